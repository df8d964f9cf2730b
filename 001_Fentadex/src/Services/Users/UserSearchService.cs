using System.Collections.Generic;
using System.Linq;
using Fentadex.Model;
using Fentadex.Services.Text;

namespace Fentadex.Services.Users
{
	/// <summary>
	/// Finds cached users (UsersManager.UserMap) whose full name or email contains the search term,
	/// ignoring case, through a trigram index built over the current cache.
	/// </summary>
	public class UserSearchService
	{
		public IEnumerable<MinimumUserInfo> GetUsers(string term, string excludeUserId)
		{
			var index = new TrigramIndex();
			foreach (var user in UsersManager.UserMap.Values.Where(x => x.Id != excludeUserId))
			{
				index.Add(new UserDocument(user));
			}

			return index.SimpleLookup(term, SearchOptions.CaseInsensitive)
				.Select(x => ((UserDocument)x).User)
				.OrderBy(x => x.FullName)
				.ToList();
		}

		/// <summary>
		/// One user in the index; documents are told apart by reference, so users with equal names
		/// are all found.
		/// </summary>
		class UserDocument : IDocument
		{
			public UserDocument(MinimumUserInfo user)
			{
				User = user;
			}

			public MinimumUserInfo User { get; }

			public string GetContent()
			{
				return User.FullName + "\n" + User.Email;
			}
		}
	}
}
