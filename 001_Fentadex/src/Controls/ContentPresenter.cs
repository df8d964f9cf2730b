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
            var c = (ContentPresenter)bindable;
            var tpl = c.ItemTemplate;
            if (tpl != null)
            {
                // The template's root must be a View, or this cast throws. Every template change
                // builds a fresh instance that replaces the previous content.
                var v = (View)tpl.CreateContent();
                c.Content = v;
            } 
            else
            {
                // A null template leaves the presenter empty.
                c.Content = null;
            }
        }
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
    }
}
