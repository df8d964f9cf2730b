// The host side of the stand-in phone: starts Fentadex as Android's launcher would and works its screen as a user
// would: what is shown, as text (numbered [n] targets, #n list items, dialogs, loading, toasts), tap, type, pick,
// drag, back, dialog answers, photos the app asks for, broadcasts. Used by the terminal launcher and by the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.OS;
using Fentadex.Droid;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Fentadex.Launcher
{
	public class Phone
	{
		readonly List<object> targets = new List<object>();
		readonly List<(ListView List, int Index, Cell Cell)> items = new List<(ListView, int, Cell)>();
		TaskCompletionSource<string> photo;

		public MainActivity Activity { get; private set; }
		// "take" or "pick" while the app waits for an image file.
		public string PhotoRequest { get; private set; }

		// Starts the app: a plain launch, or a fentadex:// link opened with it.
		public static Phone Start(string link = null)
		{
			var phone = new Phone();
			MediaDevice.GetImageFile = phone.AskPhoto;
			phone.Open(link == null ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Android.Net.Uri.Parse(link)));
			return phone;
		}

		// Starts the activity the intent names (MainActivity when it names none) with that intent.
		void Open(Intent intent) => MainLoop.Run(() =>
		{
			Activity = (MainActivity)System.Activator.CreateInstance(intent.Component ?? typeof(MainActivity));
			Activity.Intent = intent;
			Activity.PerformCreate(null);
		});

		// Tapping a posted notification sends its pending intent; the running activity is stopped first, as on leaving it.
		public void TapNotification(int id)
		{
			var notifications = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
			Notification n;
			lock (notifications.Posted)
				if (!notifications.Posted.TryGetValue(id, out n)) throw new InvalidOperationException("no notification " + id);
			if (!Asleep) Sleep();
			Open(n.ContentIntent.Intent);
			Asleep = false;
		}

		// Whether the app is in the background (stopped, as on leaving it).
		public bool Asleep { get; private set; }

		public void Sleep() { MainLoop.Run(() => Activity.PerformStop()); Asleep = true; }
		public void Resume() { MainLoop.Run(() => Activity.PerformRestart()); Asleep = false; }
		public void Back() => MainLoop.Run(() => Activity.OnBackPressed());

		async Task<string> AskPhoto(string kind)
		{
			photo = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
			PhotoRequest = kind;
			try { return await photo.Task; } finally { PhotoRequest = null; }
		}

		// Hands the app the image file it asked for (null: the user cancels).
		public void Photo(string path) => (PhotoRequest != null ? photo : throw new InvalidOperationException("the app has not asked for a photo")).TrySetResult(path);

		public void Answer(string button)
		{
			// A loading or progress dialog with a cancel button is answered by that button.
			if (DialogHost.Current == null && DialogHost.Busy?.OnCancel != null && string.Equals(DialogHost.Busy.CancelText, button, StringComparison.OrdinalIgnoreCase)) { DialogHost.Busy.Cancel(); return; }
			var dialog = DialogHost.Current ?? throw new InvalidOperationException("no dialog is open");
			if (!dialog.Answer(button)) throw new InvalidOperationException("the dialog has no button " + button);
		}

		// Broadcasts an intent (action and string extras), as the system or GCM would, and waits for the app's service.
		public void Broadcast(string action, IDictionary<string, string> extras = null)
		{
			MainLoop.Run(() =>
			{
				var intent = new Intent(action);
				foreach (var extra in extras ?? new Dictionary<string, string>()) intent.PutExtra(extra.Key, extra.Value);
				Activity.SendBroadcast(intent);
			});
			IntentService.Work.Wait(10000);
		}

		public void Tap(string key) => MainLoop.Run(() =>
		{
			switch (Find(key, false))
			{
				case Button b: if (b.IsEnabled) ((IButtonController)b).SendClicked(); break;
				case MenuItem t: ((IMenuItemController)t).Activate(); break;
				case MasterDetailPage md: md.IsPresented = !md.IsPresented; break;
				case Switch s: s.IsToggled = !s.IsToggled; break;
				case View v: foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>()) g.SendTapped(v); break;
			}
		});

		public void Type(string field, string text) => MainLoop.Run(() =>
		{
			switch (Find(field, true))
			{
				case Slider s: s.Value = double.Parse(text); break;
				case InputView input: input.Text = text; break;
				default: throw new InvalidOperationException(field + " is not a field");
			}
		});

		public void Pick(int index) => MainLoop.Run(() =>
		{
			Describe();
			if (index < 0 || index >= items.Count) throw new InvalidOperationException("no list item #" + index);
			items[index].List.NotifyRowTapped(items[index].Index, items[index].Cell);
		});

		// A long press on list item from, dragged to item to's place in the same list, on the list's native view.
		public void Drag(int from, int to) => MainLoop.Run(() =>
		{
			Describe();
			if (from < 0 || to < 0 || from >= items.Count || to >= items.Count || items[from].List != items[to].List) throw new InvalidOperationException("no list items #" + from + " and #" + to + " in one list");
			var list = (Platform.GetNativeView(items[from].List) as IVisualElementRenderer)?.Control as Android.Widget.ListView ?? throw new InvalidOperationException("list item #" + from + " can't be dragged");
			list.PerformDrag(list.HeaderViewsCount + items[from].Index, list.HeaderViewsCount + items[to].Index);
		});

		// A target by its number in the last description, else by StyleId, AutomationId, text or placeholder.
		object Find(string key, bool field)
		{
			if (int.TryParse(key, out var n) && n >= 1 && n <= targets.Count) return targets[n - 1];
			Describe();
			var candidates = targets.Where(t => field == (t is InputView || t is Slider)).ToList();
			return candidates.FirstOrDefault(t => Names(t).Any(s => string.Equals(s, key, StringComparison.OrdinalIgnoreCase)))
				?? candidates.FirstOrDefault(t => Names(t).Any(s => s != null && s.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0))
				?? throw new InvalidOperationException("nothing to " + (field ? "type into" : "tap") + " named " + key);
		}

		static IEnumerable<string> Names(object target) => target is Element e
			? new[] { e.StyleId, e.AutomationId, (e as MenuItem)?.Text, (e as Entry)?.Placeholder, (e as Editor)?.Placeholder, e is MasterDetailPage ? "menu" : e is SearchBar ? "search" : Text(e) }
			: new string[0];

		// Waits until the screen has stayed the same for a moment with no loading shown, and returns it.
		public string Settle(int timeoutMs = 15000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			var last = Describe();
			while (DateTime.UtcNow < end)
			{
				Thread.Sleep(300);
				var now = Describe();
				if (now == last && DialogHost.Busy == null) break;
				last = now;
			}
			return last;
		}

		// Waits until the screen shows the text.
		public string WaitFor(string text, int timeoutMs = 15000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			string now;
			while (!(now = Describe()).Contains(text))
			{
				if (DateTime.UtcNow > end) throw new TimeoutException("the screen never showed \"" + text + "\":\n" + now);
				Thread.Sleep(100);
			}
			return now;
		}

		public string Describe() => MainLoop.IsMainThread ? Screen() : MainLoop.Run(Screen);

		string Screen()
		{
			targets.Clear();
			items.Clear();
			var sb = new StringBuilder();
			var hidden = new List<Page>();
			foreach (var page in Platform.ShownPages)
			{
				// An open menu covers the detail page; a closed one is out of sight.
				if (hidden.Any(h => h == page || h.Descendants().Contains(page))) continue;
				if (page is MasterDetailPage md)
				{
					hidden.Add(md.IsPresented ? md.Detail : md.Master);
					sb.AppendLine(Target(page) + (md.IsPresented ? " close menu" : " menu"));
				}
				if (page is ContentPage) sb.AppendLine("== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : Clean(page.Title)) + " ==" + (page.IsBusy ? " (loading)" : ""));
				foreach (var item in page.ToolbarItems) sb.AppendLine(Target(item) + " toolbar " + Clean(item.Text));
				if (page is ContentPage c) Walk(c.Content, sb);
			}
			if (DialogHost.Busy != null) sb.AppendLine("-- loading: " + DialogHost.BusyTitle + (DialogHost.BusyPercent is int p ? " " + p + "%" : "") + (DialogHost.Busy.OnCancel != null ? " -- answer " + DialogHost.Busy.CancelText : ""));
			if (DialogHost.Toast != null) sb.AppendLine("-- toast: " + DialogHost.Toast);
			foreach (var dialog in DialogHost.Pending.Take(1))
				sb.AppendLine("-- dialog: " + string.Join(": ", new[] { dialog.Title, dialog.Message }.Where(s => !string.IsNullOrEmpty(s))) + " -- answer " + string.Join(" | ", dialog.Buttons));
			if (PhotoRequest != null) sb.AppendLine("-- the app asks for a photo (" + PhotoRequest + "): photo <file path>, or photo to cancel");
			var notifications = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
			lock (notifications.Posted)
				foreach (var n in notifications.Posted) sb.AppendLine("-- notification " + n.Key + ": " + n.Value.ContentTitle + ": " + (n.Value.BigText ?? n.Value.ContentText));
			return sb.ToString();
		}

		string Target(object target)
		{
			targets.Add(target);
			return "[" + targets.Count + "]";
		}

		// Targets inside a tappable view are listed under it, indented, without its plain text again.
		void Walk(Element element, StringBuilder sb, string indent = "", bool inTarget = false)
		{
			if (element == null || element is VisualElement v && !v.IsVisible) return;
			void Line(string text) => sb.AppendLine(indent + text);
			switch (element)
			{
				case Entry e: Line(Target(e) + " entry " + e.Placeholder + ": \"" + (e.IsPassword ? new string('*', e.Text?.Length ?? 0) : e.Text) + "\""); return;
				case Editor e: Line(Target(e) + " editor " + e.Placeholder + ": \"" + e.Text + "\""); return;
				case SearchBar e: Line(Target(e) + " search: \"" + e.Text + "\""); return;
				case Button b: Line(Target(b) + " button " + Clean(b.Text) + (b.IsEnabled ? "" : " (disabled)")); return;
				case Switch s: Line(Target(s) + " switch " + (s.IsToggled ? "on" : "off")); return;
				case Slider s: Line(Target(s) + " slider " + s.Value + " (" + s.Minimum + "-" + s.Maximum + ")"); return;
				case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
					Line(Target(view) + " " + (Text(view) is string t && t != "" ? t : view.StyleId ?? view.AutomationId ?? (view as Image)?.Source?.ToString() ?? "(" + view.GetType().Name + ")"));
					indent += "    ";
					inTarget = true;
					break;
				// A view that draws itself shows what it drew.
				case View view when Platform.GetNativeView(view)?.Drawing is Android.Graphics.Canvas canvas:
					Line("(" + view.GetType().Name + ")");
					foreach (var drawn in canvas.Drawn) Line("    " + drawn);
					return;
				case Label l: if (!inTarget && Text(l) != "") Line(Text(l)); return;
				case ActivityIndicator a: if (a.IsRunning) Line("(loading)"); return;
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Walk(child, sb, indent, inTarget);
			if (element is ListView list)
			{
				var index = 0;
				foreach (Cell cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
				{
					Line("#" + items.Count + " " + Text(cell));
					// Its context actions (a long press on the device).
					foreach (var action in cell.ContextActions) Line("    " + Target(action) + " hold: " + Clean(action.Text));
					items.Add((list, index++, cell));
				}
			}
		}

		// The visible text under an element, on one line.
		static string Text(Element element)
		{
			if (element is VisualElement v && !v.IsVisible) return "";
			switch (element)
			{
				case Label l: return Clean(l.Text ?? l.FormattedText?.ToString());
				case Button b: return Clean(b.Text);
				case Entry e: return e.IsPassword ? "" : e.Text ?? "";
				case TextCell c: return Clean(string.Join(" ", new[] { c.Text, c.Detail }.Where(s => !string.IsNullOrEmpty(s))));
				case ViewCell c: return Text(c.View);
			}
			return string.Join(" ", ((IElementController)element).LogicalChildren.Select(Text).Where(s => s != ""));
		}

		// Icon-font glyphs (private use characters) are shown by code.
		static string Clean(string s) => s == null ? "" : string.Concat(s.Select(ch => ch >= '\uE000' && ch <= '\uF8FF' ? "{" + ((int)ch).ToString("x") + "}" : ch.ToString())).Trim();
	}
}
