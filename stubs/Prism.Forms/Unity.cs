// Stands in for Prism (Prism.Forms 6): Prism.Unity, over Unity 5 and CommonServiceLocator 2, written from this app's calls.
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Unity
{
	public abstract class UnityBootstrapper
	{
		Application application;

		public IUnityContainer Container { get; protected set; }

		public void Run(Application app)
		{
			application = app;
			Run();
		}

		/// <summary>Sets up the container, the service locator and view model autowiring, then the main page.</summary>
		public virtual void Run()
		{
			Container = new UnityContainer();
			Container.RegisterInstance<IEventAggregator>(new EventAggregator());
			var locator = new UnityServiceLocator(Container);
			ServiceLocator.SetLocatorProvider(() => locator);
			// Each view model gets an INavigationService that navigates from its own view.
			ViewModelLocator.ViewModelFactory = (viewModelType, view) =>
			{
				foreach (var constructor in viewModelType.GetConstructors())
					foreach (var parameter in constructor.GetParameters())
						UnityServiceLocator.RegisterFromDependencyService(Container, parameter.ParameterType);
				return Container.Resolve(viewModelType, null,
					new DependencyOverride<INavigationService>(new PageNavigationService(name => Container.Resolve<object>(name), view)));
			};
			RegisterTypes();
			(application ?? Application.Current).MainPage = CreateMainPage();
		}

		protected abstract Page CreateMainPage();

		protected abstract void RegisterTypes();
	}

	public static class UnityExtensions
	{
		/// <summary>Registers the page as object under its class name, the name Navigate takes.</summary>
		public static IUnityContainer RegisterTypeForNavigation<TView>(this IUnityContainer container) where TView : Page =>
			container.RegisterType<object, TView>(typeof(TView).Name);
	}

	class UnityServiceLocator : ServiceLocatorImplBase
	{
		readonly IUnityContainer container;

		public UnityServiceLocator(IUnityContainer container) { this.container = container; }

		protected override object DoGetInstance(Type serviceType, string key)
		{
			if (key == null)
				RegisterFromDependencyService(container, serviceType);
			return container.Resolve(serviceType, key);
		}

		/// <summary>Platform services come from Xamarin.Forms' DependencyService when the container has none.</summary>
		internal static void RegisterFromDependencyService(IUnityContainer container, Type serviceType)
		{
			if (!serviceType.IsInterface || container.IsRegistered(serviceType) || serviceType == typeof(INavigationService))
				return;
			var instance = typeof(DependencyService).GetMethod(nameof(DependencyService.Get)).MakeGenericMethod(serviceType)
				.Invoke(null, new object[] { DependencyFetchTarget.GlobalInstance });
			if (instance != null)
				container.RegisterInstance(serviceType, instance);
		}

		protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => container.ResolveAll(serviceType);
	}
}
