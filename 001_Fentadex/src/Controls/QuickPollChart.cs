/*
 * A chart view with a bindable QuickPollContext property that defaults to null and binds one way.
 */
using Xamarin.Forms;

using Fentadex.Model.News;

namespace Fentadex.Controls
{
    public class QuickPollChart : View
    {
        /// <summary>
        /// Registers OnContextChanged as the change callback, so every new value set through
        /// Context or a binding reaches that handler.
        /// </summary>
        public static readonly BindableProperty ContextProperty =
            BindableProperty.Create(nameof(Context), typeof(QuickPollContext), typeof(QuickPollChart), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnContextChanged);

        public QuickPollChart()
        {
        }

        public QuickPollContext Context
        {
            get { return (QuickPollContext)GetValue(ContextProperty); }

            set { SetValue(ContextProperty, value); }
        }

        static void OnContextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            
        }
    }
}
