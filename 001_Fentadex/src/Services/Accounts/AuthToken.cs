/*
 * Holds a token and its expiry; IsExpired turns true one hour before Expires.
 */
using System;

namespace Fentadex.Services.Accounts
{
	public class AuthToken
	{
		public string Token
		{
			get; set;
		}

		public DateTime Expires
		{
			get; set;
		}

		public bool IsExpired => Expires.AddHours(-1) <= DateTime.UtcNow;
	}
}
