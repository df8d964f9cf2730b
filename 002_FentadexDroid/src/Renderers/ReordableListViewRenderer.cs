using Android.Views;
using Android.Widget;
using Fentadex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ListView = Xamarin.Forms.ListView;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(ReordableListView), typeof(Fentadex.Droid.Renderers.ReordableListViewRenderer))]

namespace Fentadex.Droid.Renderers
{
    /// <summary>
    /// Lets the user reorder a ReordableListView: a long press on a row starts dragging it (its
    /// cell's IsDragging is true until the drag ends), and dropping it on another row's place hands
    /// the move to ReordableListView.MoveItem.
    /// </summary>
    public class ReordableListViewRenderer : ListViewRenderer
    {
        ReordableViewCell dragged;
        int source;

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                Control.ItemLongClick -= OnItemLongClick;
                Control.Drag -= OnDrag;
            }

            if (e.NewElement != null)
            {
                Control.ItemLongClick += OnItemLongClick;
                Control.Drag += OnDrag;
            }
        }

        void OnItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // Native positions count the list's header views before its rows.
            source = e.Position - Control.HeaderViewsCount;
            dragged = CellAt(source);
            e.Handled = dragged != null && Control.StartDrag(null, new View.DragShadowBuilder(e.View), null, 0);
            if (e.Handled)
            {
                dragged.IsDragging = true;
            }
        }

        void OnDrag(object sender, View.DragEventArgs e)
        {
            // Only a drag this list started is taken.
            e.Handled = dragged != null;
            switch (e.Event.Action)
            {
                case DragAction.Drop:
                    var destination = Control.PointToPosition((int)e.Event.GetX(), (int)e.Event.GetY()) - Control.HeaderViewsCount;
                    if (dragged != null && destination != source && CellAt(destination) != null)
                    {
                        ((ReordableListView)Element).MoveItem(source, destination);
                    }
                    break;
                case DragAction.Ended:
                    if (dragged != null)
                    {
                        dragged.IsDragging = false;
                    }
                    dragged = null;
                    break;
            }
        }

        ReordableViewCell CellAt(int position)
        {
            var cells = ((ITemplatedItemsView<Cell>)Element).TemplatedItems;
            return position >= 0 && position < cells.Count ? cells[position] as ReordableViewCell : null;
        }
    }
}
