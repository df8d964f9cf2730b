using Prism.Mvvm;

namespace Fentadex.Services.NewsFeed
{
	/// <summary>
	/// Bindable state of the news feed, such as whether older posts remain to be loaded.
	/// </summary>
	public class NewsFeedStateProvider : BindableBase
	{
		private bool areMoreAvailable;

		public bool AreMoreAvailable
		{
			get { return areMoreAvailable; }
			set { SetProperty(ref areMoreAvailable, value); }
		}
	}
}
