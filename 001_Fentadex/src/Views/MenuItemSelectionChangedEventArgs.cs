/*
 * Event data for a menu selection change that holds the previous and new menu items. Both are set
 * once in the constructor and are exposed read-only.
 */
using System;

namespace Fentadex.Views
{
    public class MenuItemSelectionChangedEventArgs : EventArgs
    {
        private readonly MenuPageItem oldItem;
        private readonly MenuPageItem newItem;

        /// <summary>
        /// newItem must not be null, while oldItem may be null.
        /// </summary>
        public MenuItemSelectionChangedEventArgs(MenuPageItem oldItem, MenuPageItem newItem)
        {
            if (newItem == null)
            {
                throw new ArgumentNullException(nameof(newItem));
            }
            this.oldItem = oldItem;
            this.newItem = newItem;
        }

        public MenuPageItem OldItem
        {
            get
            {
                return this.oldItem;
            }
        }

        public MenuPageItem NewItem
        {
            get
            {
                return this.newItem;
            }
        }
    }
}
