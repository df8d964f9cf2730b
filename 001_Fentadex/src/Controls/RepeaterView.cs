using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fentadex.Controls
{
    /// <summary>
    /// A StackLayout that shows one view per item of ItemsSource, built from TemplateSelector when
    /// set, otherwise from ItemTemplate, with the item as its binding context. The views are
    /// rebuilt whenever the source collection changes, except once the view has been shown and is no
    /// longer in the application's pages (a page left or replaced), so that those views stop
    /// rebuilding and are not kept alive by a long-lived collection; shown again, they rebuild.
    /// Tapping a view runs ItemClickCommand with its item.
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

        // The elements above this view, each watched for its own parent changing.
        readonly List<Element> ancestors = new List<Element>();
        INotifyCollectionChanged followed;
        bool shown;
        bool wasShown;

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
            repeater.Follow();
            repeater.Populate();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            WatchAncestors();
        }

        void OnAncestorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parent))
            {
                WatchAncestors();
            }
        }

        void WatchAncestors()
        {
            foreach (var ancestor in ancestors)
            {
                ancestor.PropertyChanged -= OnAncestorPropertyChanged;
            }
            ancestors.Clear();
            shown = false;
            for (var element = Parent; element != null && !shown; element = element.Parent)
            {
                shown = element is Application;
                if (!shown)
                {
                    ancestors.Add(element);
                    element.PropertyChanged += OnAncestorPropertyChanged;
                }
            }
            wasShown |= shown;
            if (Follow() && followed != null)
            {
                Populate();
            }
        }

        // Follows the changes of ItemsSource unless the view was shown and is no longer; returns
        // whether that changed.
        bool Follow()
        {
            var source = shown || !wasShown ? ItemsSource as INotifyCollectionChanged : null;
            if (source == followed)
            {
                return false;
            }
            if (followed != null)
            {
                followed.CollectionChanged -= OnCollectionChanged;
            }
            followed = source;
            if (followed != null)
            {
                followed.CollectionChanged += OnCollectionChanged;
            }
            return true;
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
