// Stands in for Prism (Prism.Forms 6): Prism.Mvvm, written from this app's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
	public abstract class BindableBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Stores the value and raises PropertyChanged; false when the value was equal already.</summary>
		protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value))
				return false;
			storage = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression) =>
			OnPropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
	}

	public static class ViewModelLocator
	{
		public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
			"AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

		public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

		public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

		/// <summary>Builds a view model of the given type for the given view; installed by the bootstrapper.</summary>
		internal static Func<Type, BindableObject, object> ViewModelFactory { get; set; }

		static void OnAutowireViewModelChanged(BindableObject view, object oldValue, object newValue)
		{
			if (!((bool?)newValue ?? false))
				return;
			// Convention: Fentadex.Views.XPage -> Fentadex.ViewModels.XPageViewModel, in the view's assembly.
			var viewType = view.GetType();
			var name = viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel";
			var viewModelType = viewType.GetTypeInfo().Assembly.GetType(name);
			if (viewModelType == null)
				return;
			view.BindingContext = ViewModelFactory != null ? ViewModelFactory(viewModelType, view) : Activator.CreateInstance(viewModelType);
		}
	}
}
