// Stands in for Xamarin.Forms.Platform.Android: Forms.Init and ViewInitialized, FormsApplicationActivity,
// [ExportRenderer], the Entry/Editor/ListView renderers and ToAndroid. In place of a screen, the platform keeps for the
// page(s) shown a native view per element (the exported renderer, else a TextView, EditText, Button or View),
// raising ViewInitialized for each, and sends Appearing/Disappearing as the shown pages change.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public class ViewInitializedEventArgs : EventArgs
	{
		public VisualElement View { get; internal set; }
		public AView NativeView { get; internal set; }
	}

	public static class Forms
	{
		public static bool IsInitialized { get; private set; }
		public static Context Context { get; private set; }
		public static event EventHandler<ViewInitializedEventArgs> ViewInitialized;

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized) return;
			HeadlessPlatform.Install();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			IsInitialized = true;
		}

		internal static void SendViewInitialized(VisualElement view, AView nativeView) =>
			ViewInitialized?.Invoke(view, new ViewInitializedEventArgs { View = view, NativeView = nativeView });
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : Activity
	{
		public Application FormsApplication { get; private set; }

		protected void LoadApplication(Application application)
		{
			FormsApplication = Application.Current = application ?? throw new ArgumentNullException(nameof(application));
			Platform.Attach(application);
			application.SendStart();
		}

		protected override void OnStop() => FormsApplication?.SendSleepAsync();
		protected override void OnRestart() => FormsApplication?.SendResume();

		// Back goes to the top modal page, else the main page; unhandled, it closes a modal page or the activity.
		public override void OnBackPressed()
		{
			var main = FormsApplication?.MainPage;
			var modal = main?.Navigation.ModalStack.LastOrDefault();
			if ((modal ?? main)?.SendBackButtonPressed() == true) return;
			if (modal != null) main.Navigation.PopModalAsync();
			else base.OnBackPressed();
		}
	}

	public static class Platform
	{
		static readonly ConditionalWeakTable<VisualElement, AView> views = new ConditionalWeakTable<VisualElement, AView>();
		static Application app;
		static List<Page> shown = new List<Page>();
		static bool pending;

		// The pages on screen, outermost first (the top modal page or the main page, then the pages they show).
		public static IReadOnlyList<Page> ShownPages => shown;
		// The element's renderer or stand-in native view, once it has been on screen.
		public static AView GetNativeView(VisualElement element) => views.TryGetValue(element, out var v) ? v : null;

		internal static void Attach(Application application)
		{
			app = application;
			application.DescendantAdded += (s, e) => Refresh();
			application.DescendantRemoved += (s, e) => Refresh();
			application.ModalPushed += (s, e) => Refresh();
			application.ModalPopped += (s, e) => Refresh();
			application.PropertyChanged += (s, e) => Refresh();
			Refresh();
		}

		static void Refresh()
		{
			lock (views) { if (pending) return; pending = true; }
			MainLoop.Post(Update);
		}

		static void Update()
		{
			lock (views) pending = false;
			var now = new List<Page>();
			Collect(app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage, now);
			foreach (var page in now) Realize(page);
			var gone = shown.Except(now).Reverse().ToList();
			var come = now.Except(shown).ToList();
			shown = now;
			foreach (var page in gone) page.SendDisappearing();
			foreach (var page in come) page.SendAppearing();
		}

		static void Collect(Page page, List<Page> pages)
		{
			if (page == null) return;
			pages.Add(page);
			if (page is MasterDetailPage md) { Collect(md.Master, pages); Collect(md.Detail, pages); }
			else if (page is IPageContainer<Page> container) Collect(container.CurrentPage, pages);
		}

		static void Realize(Element element)
		{
			if (element is VisualElement visual && !views.TryGetValue(visual, out _))
			{
				var rendererType = Registrar.Registered.GetHandlerType(visual.GetType());
				AView nativeView;
				if (rendererType != null)
				{
					var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType);
					renderer.SetElement(visual);
					views.Add(visual, (AView)renderer);
					// No layout pass runs: a renderer is laid out across the screen at the height its element asks for.
					var metrics = global::Android.App.Application.Context.Resources.DisplayMetrics;
					((AView)renderer).Layout(0, 0, metrics.WidthPixels, (int)(Math.Max(0, visual.HeightRequest) * metrics.Density));
					nativeView = renderer.Control ?? (AView)renderer;
				}
				else
				{
					nativeView = visual is Label ? new TextView() : visual is Entry || visual is Editor ? new EditText() : visual is Button ? new global::Android.Widget.Button() : new AView();
					views.Add(visual, nativeView);
				}
				// A focus request (Focus/Unfocus) is granted at once, as the device's input views do.
				if (visual is InputView) visual.FocusChangeRequested += (s, e) => { visual.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus); e.Result = true; };
				Forms.SendViewInitialized(visual, nativeView);
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				if (!(child is Page)) Realize(child);
		}
	}

	public interface IVisualElementRenderer
	{
		VisualElement Element { get; }
		AView Control { get; }
		void SetElement(VisualElement element);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public abstract class ViewRenderer<TView, TNativeView> : AView, IVisualElementRenderer where TView : View where TNativeView : AView, new()
	{
		public TView Element { get; private set; }
		public TNativeView Control { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;
		AView IVisualElementRenderer.Control => Control;

		public void SetElement(VisualElement element)
		{
			var old = Element;
			if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
			Element = (TView)element;
			if (Element != null) Element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			// Here the base class creates the native control itself, once, when the first element
			// is set; in Xamarin.Forms each renderer creates its own control and passes it to
			// SetNativeControl.
			if (e.NewElement != null && Control == null) Control = new TNativeView();
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
	}

	/// <summary>
	/// These renderers add nothing to the base class, so the EditText or native ListView never
	/// receives the element's text, placeholder or items; the library's renderers copy those
	/// properties onto the control.
	/// </summary>
	public class EntryRenderer : ViewRenderer<Entry, EditText> { }
	public class EditorRenderer : ViewRenderer<Editor, EditText> { }
	public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView> { }

	public static class ColorExtensions
	{
		static int Channel(double c) => (int)Math.Round(255 * Math.Max(0, Math.Min(1, c)));
		public static global::Android.Graphics.Color ToAndroid(this Color self) =>
			new global::Android.Graphics.Color(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));
	}
}
