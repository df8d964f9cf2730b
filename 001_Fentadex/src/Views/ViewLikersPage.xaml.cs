namespace Fentadex.Views
{
    using System;
    using Xamarin.Forms;
    
    /// <summary>
    /// Represents a page that is used to display the list of users who liked an item
    /// </summary>
    public partial class ViewLikersPage : ContentPage
	{
        /// <summary>
        /// Init. a new isntance of the <see cref="ViewLikersPage"/> class.
        /// </summary>
		public ViewLikersPage()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Event fired when an element of the list is selected.
        /// </summary>
        /// <param name="sender">Object that represents the event sender.</param>
        /// <param name="e">Event's arguments</param>
        private void ListView_ItemSelected(object sender, EventArgs e)
        {
            // Throws InvalidCastException if this handler is attached to anything but a ListView.
            var listView = (ListView)sender;
            // Clearing the selection removes the row highlight and lets the same row be tapped
            // again; the resulting null-selection event just sets null again.
            listView.SelectedItem = null;
        }
    }
}
