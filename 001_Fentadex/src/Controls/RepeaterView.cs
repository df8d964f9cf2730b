using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fentadex.Controls
{
    /// <summary>
    /// A StackLayout that shows one view per item of ItemsSource, built from TemplateSelector when
    /// set, otherwise from ItemTemplate, with the item as its binding context. The views are
    /// rebuilt whenever the source collection changes. Tapping a view runs ItemClickCommand with
    /// its item.
    /// </summary>
    public class RepeaterView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView), null, propertyChanged: (b, o, n) => ((RepeaterView)b).Populate());

        public static readonly BindableProperty TemplateSelectorProperty =
            BindableProperty.Create(nameof(TemplateSelector), typeof(DataTemplateSelector), typeof(RepeaterView), null, propertyChanged: (b, o, n) => ((RepeaterView)b).Populate());

        public static readonly BindableProperty ItemClickCommandProperty =
            BindableProperty.Create(nameof(ItemClickCommand), typeof(ICommand), typeof(RepeaterView));

        public event EventHandler<ItemCreatedEventArgs> ItemCreated;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public DataTemplateSelector TemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(TemplateSelectorProperty); }
            set { SetValue(TemplateSelectorProperty, value); }
        }

        public ICommand ItemClickCommand
        {
            get { return (ICommand)GetValue(ItemClickCommandProperty); }
            set { SetValue(ItemClickCommandProperty, value); }
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var repeater = (RepeaterView)bindable;
            var oldCollection = oldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= repeater.OnCollectionChanged;
            }
            var newCollection = newValue as INotifyCollectionChanged;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += repeater.OnCollectionChanged;
            }
            repeater.Populate();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Populate();
        }

        void Populate()
        {
            Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                var template = TemplateSelector != null ? TemplateSelector.SelectTemplate(item, this) : ItemTemplate;
                if (template == null)
                {
                    continue;
                }
                var view = (View)template.CreateContent();
                view.BindingContext = item;
                // The command is read at tap time, so one set after the items were built still
                // applies.
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) =>
                {
                    if (ItemClickCommand != null && ItemClickCommand.CanExecute(item))
                    {
                        ItemClickCommand.Execute(item);
                    }
                };
                view.GestureRecognizers.Add(tap);
                ItemCreated?.Invoke(this, new ItemCreatedEventArgs(item));
                Children.Add(view);
            }
        }
    }

    public class ItemCreatedEventArgs : EventArgs
    {
        public ItemCreatedEventArgs(object model)
        {
            Model = model;
        }

        public object Model { get; }
    }
}
