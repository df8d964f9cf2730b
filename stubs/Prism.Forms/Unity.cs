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
			ViewModelLocator.ViewModelFactory = (viewModelType, view) => Container.Resolve(viewModelType, null,
				new DependencyOverride<INavigationService>(new PageNavigationService(name => Container.Resolve<object>(name), view)));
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

		protected override object DoGetInstance(Type serviceType, string key) => container.Resolve(serviceType, key);

		protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => container.ResolveAll(serviceType);
	}
}
