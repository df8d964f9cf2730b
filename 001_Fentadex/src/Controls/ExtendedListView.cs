using System.Windows.Input;
using Xamarin.Forms;

namespace Fentadex.Controls
{
    /// <summary>
    /// ListView that runs Command with the tapped item.
    /// </summary>
    public class ExtendedListView : ListView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ExtendedListView));

        /// <summary>
        /// The caching strategy is given in XAML as x:Arguments.
        /// </summary>
        public ExtendedListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            ItemTapped += (sender, e) =>
            {
                if (Command != null && Command.CanExecute(e.Item))
                {
                    Command.Execute(e.Item);
                }
            };
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
