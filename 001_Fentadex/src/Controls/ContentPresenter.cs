/*
 * Shows content built from a DataTemplate: setting ItemTemplate fires OnItemTemplateChanged, which
 * creates a new instance of the template as Content, or clears Content when the template is null.
 */
namespace Fentadex.Controls
{
    using Xamarin.Forms;

    public class ContentPresenter : ContentView
    {
        public ContentPresenter()
        {
      
        }

        public static readonly BindableProperty ItemTemplateProperty =
          BindableProperty.Create(
            "ItemTemplate", typeof(DataTemplate), typeof(ContentPresenter),
            propertyChanged: OnItemTemplateChanged);

        private static void OnItemTemplateChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var presenter = (ContentPresenter)bindable;
            var template = presenter.ItemTemplate;
            if (template != null)
            {
                // The cast throws InvalidCastException if the template's root is not a View, such
                // as a ViewCell.
                presenter.Content = (View)template.CreateContent();
            } 
            else
            {
                presenter.Content = null;
            }
        }
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
    }
}
