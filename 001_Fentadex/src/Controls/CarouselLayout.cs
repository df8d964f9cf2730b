/*
 * Shows one item of a bound list at a time as the view's Content. Setting ItemsSource resets the
 * index to 0 and builds the view for the first item. Changing SelectedIndex raises
 * SelectedIndexChanged and then rebuilds the view for the new index. Each view comes from either
 * ItemTemplate or ItemTemplateSelector, never both, and its BindingContext is set to the item it
 * shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Fentadex.Controls
{
	public class CarouselLayout : ContentView
	{
		/// <summary>
		/// Raised before the new view is built, so handlers still see the previous SelectedItem and
		/// SelectedView.
		/// </summary>
		public event EventHandler SelectedIndexChanged;

		public CarouselLayout ()
		{			
		}

		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create (
			nameof (ItemsSource),
			typeof(IList),
			typeof(CarouselLayout),
			default(IList),
			BindingMode.OneWay,
			null,
			(bindableObject, oldValue, newValue) => ((CarouselLayout)bindableObject).ItemsSourceChanged (),
			null,
			null,
			null);

		public IList ItemsSource {
			get { return (IList)GetValue (ItemsSourceProperty); }
			set { SetValue (ItemsSourceProperty, value); }
		}

		public static readonly BindableProperty ItemTemplateProperty =
			BindableProperty.Create (
				nameof (ItemTemplate),
				typeof(DataTemplate),
				typeof(CarouselLayout),
				default(DataTemplate));

		public DataTemplate ItemTemplate {
			get { return (DataTemplate)GetValue (ItemTemplateProperty); }
			set { SetValue (ItemTemplateProperty, value); }
		}

		public static readonly BindableProperty ItemTemplateSelectorProperty =
			BindableProperty.Create (
				nameof (ItemTemplateSelector),
				typeof(DataTemplateSelector),
				typeof(CarouselLayout),
				default(DataTemplateSelector));

		public DataTemplateSelector ItemTemplateSelector {
			get { return (DataTemplateSelector)GetValue (ItemTemplateSelectorProperty); }
			set { SetValue (ItemTemplateSelectorProperty, value); }
		}

		/// <summary>
		/// Set only when SetContent succeeds, so it keeps the last shown item when the index is out
		/// of range.
		/// </summary>
		public object SelectedItem { get; private set; }

		public object SelectedView { get; private set; }

		public static readonly BindableProperty SelectedIndexProperty =
			BindableProperty.Create (
				nameof (SelectedIndex),
				typeof(int),
				typeof(CarouselLayout),
				0,
				BindingMode.OneWay,
				null,
				(bindable, oldValue, newValue) => ((CarouselLayout)bindable).OnSelectedIndexChanged ((int)oldValue, (int)newValue));

		public int SelectedIndex {
			get { return (int)GetValue (SelectedIndexProperty); }
			set { SetValue (SelectedIndexProperty, value); }
		}

		void OnSelectedIndexChanged (int oldValue, int newValue)
		{
			EventHandler handler = SelectedIndexChanged;

			if (handler != null) {
				handler (this, EventArgs.Empty);
			}

			// Both branches end in SetContent, so the direction does not change the result.
			if (newValue > oldValue) {
				MoveForward ();
			} else {
				MoveBackward ();
			}
		}

		void ItemsSourceChanged ()
		{
			// A bindable property's changed callback does not run when the value is unchanged, so
			// the explicit SetContent below is needed when the index was already 0. From any other
			// index the content is built twice.
			SelectedIndex = 0;
			SetContent ();
		}

		View CreateContent (object item)
		{
			// Exactly one template source must be set, or this throws. A selector that returns
			// null gives an empty ContentView.
			if (ItemTemplate != null && ItemTemplateSelector != null) {
				throw new InvalidOperationException ("Cannot set both the ItemTemplate and ItemTemplateSelector properties.");
			}
			if (ItemTemplate == null && ItemTemplateSelector == null) {
				throw new InvalidOperationException ("No template is set to materialize views for items. Set either the ItemTemplate or ItemTemplateSelector properties.");
			}
			if (ItemTemplate != null) {
				return (View)ItemTemplate.CreateContent ();
			}
			if (ItemTemplateSelector != null) {
				DataTemplate template = ItemTemplateSelector.SelectTemplate (item, this);
				if (template != null) {
					return (View)template.CreateContent ();
				}
			}
			return new ContentView ();
		}

		void MoveForward()
		{
			SetContent ();
		}

		void MoveBackward()
		{
			SetContent ();
		}

		void SetContent ()
		{
			if (ItemsSource == null) {
				return;
			}
			// An index outside the list leaves the current Content untouched. For example, with 3
			// items an index of 3 or -1 shows nothing new.
			if (SelectedIndex < 0 || SelectedIndex >= ItemsSource.Count) {
				return;
			}
			var item = ItemsSource [SelectedIndex];
			var content = CreateContent (item);
			content.BindingContext = item;
			Content = content;
			SelectedItem = item;
			SelectedView = content;
		}

		public static readonly BindableProperty IsKeyboardShownProperty = BindableProperty.Create (nameof (IsKeyboardShown), typeof(bool), typeof(CarouselLayout), false, BindingMode.OneWay);

		public bool IsKeyboardShown {
			get { return (bool)GetValue (IsKeyboardShownProperty); }
			set { SetValue (IsKeyboardShownProperty, value); }
		}
	}
}
