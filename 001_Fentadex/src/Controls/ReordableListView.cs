using Fentadex.Model;
using Xamarin.Forms;

namespace Fentadex.Controls
{
    /// <summary>
    /// ListView whose rows the user drags into a new order. The platform reports a finished drag
    /// through MoveItem; the move is handed to the binding context, which reorders the items.
    /// </summary>
    public class ReordableListView : ListView
    {
        public void MoveItem(int source, int destination)
        {
            (BindingContext as IMoveHandler)?.HandleMove(source, destination);
        }
    }

    /// <summary>
    /// Row of a ReordableListView; IsDragging is true while the user drags it.
    /// </summary>
    public class ReordableViewCell : ViewCell
    {
        public static readonly BindableProperty IsDraggingProperty =
            BindableProperty.Create(nameof(IsDragging), typeof(bool), typeof(ReordableViewCell), false);

        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }
    }
}
