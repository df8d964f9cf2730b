// Stands in for Acr.UserDialogs (UserDialogs, IUserDialogs, IProgressDialog, MaskType, AlertConfig), written from
// this app's calls. There is no screen: every alert, confirm and action sheet becomes a PendingDialog in DialogHost,
// which the device's terminal (or a test) shows and answers by button text; loading/progress and toasts are kept there too.
// Answers, OnOk and OnCancel come back through the SynchronizationContext that was current when the dialog was shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
	public enum MaskType { Black }

	public class AlertConfig
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public string OkText { get; set; } = "Ok";
		public Action OnOk { get; set; }
	}

	public interface IProgressDialog : IDisposable
	{
		int PercentComplete { get; set; }
		string CancelText { get; set; }
		Action OnCancel { get; set; }
		void Show();
		void Hide();
	}

	public interface IUserDialogs
	{
		void Alert(string message, string title = null, string okText = null);
		void Alert(AlertConfig config);
		Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
		Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
		Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
		IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
		IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
		void ShowLoading(string title = null, MaskType? maskType = null);
		void HideLoading();
		void ShowSuccess(string message, int timeoutMillis = 2000);
	}

	public static class UserDialogs
	{
		public static IUserDialogs Instance { get; set; } = new TerminalUserDialogs();

		// Acr takes the Android activity here to find a window; DialogHost needs none.
		public static void Init(object activity) { }
	}

	public enum DialogKind { Alert, Confirm, ActionSheet }

	/// <summary>A dialog on screen until it is answered (Answer) or its token is cancelled.</summary>
	public class PendingDialog
	{
		readonly TaskCompletionSource<string> answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

		internal PendingDialog(DialogKind kind, string title, string message, string cancelText, CancellationToken? token, params string[] buttons)
		{
			Kind = kind; Title = title; Message = message; CancelText = cancelText;
			Buttons = buttons.Concat(new[] { cancelText }).Where(b => b != null).ToArray();
			DialogHost.Add(this);
			token?.Register(() => { if (DialogHost.Remove(this)) answer.TrySetCanceled(); });
		}

		public DialogKind Kind { get; }
		public string Title { get; }
		public string Message { get; }
		/// <summary>The buttons in order (OK first; cancel, when there is one, last).</summary>
		public IReadOnlyList<string> Buttons { get; }
		public string CancelText { get; }
		/// <summary>Completes with the text of the tapped button.</summary>
		public Task<string> Result => answer.Task;

		/// <summary>Taps the button with this text (any case); false when there is none or the dialog is gone.</summary>
		public bool Answer(string button)
		{
			var tapped = Buttons.FirstOrDefault(b => string.Equals(b, button?.Trim(), StringComparison.OrdinalIgnoreCase));
			if (tapped == null || !DialogHost.Remove(this)) return false;
			answer.TrySetResult(tapped);
			return true;
		}
	}

	public class ProgressDialog : IProgressDialog
	{
		readonly SynchronizationContext context = SynchronizationContext.Current;
		int percent;

		internal ProgressDialog(string title, bool isProgress, Action onCancel, string cancelText)
		{
			Title = title; IsProgress = isProgress; OnCancel = onCancel; CancelText = cancelText;
		}

		public string Title { get; }
		/// <summary>True for Progress (shows PercentComplete), false for Loading.</summary>
		public bool IsProgress { get; }
		public bool IsShowing { get; private set; }
		public string CancelText { get; set; }
		public Action OnCancel { get; set; }
		public int PercentComplete { get => percent; set { percent = value; DialogHost.RaiseChanged(); } }

		public void Show() { if (!IsShowing) { IsShowing = true; DialogHost.Add(this); } }
		public void Hide() { if (IsShowing) { IsShowing = false; DialogHost.Remove(this); } }
		public void Dispose() => Hide();

		/// <summary>Taps the cancel button: hides the dialog and runs OnCancel; false when it has none.</summary>
		public bool Cancel()
		{
			var onCancel = OnCancel;
			if (onCancel == null || !IsShowing) return false;
			Hide();
			if (context != null) context.Post(_ => onCancel(), null); else onCancel();
			return true;
		}
	}

	/// <summary>The device's side of the dialogs: what is on screen, and the way to answer it.</summary>
	public static class DialogHost
	{
		static readonly object gate = new object();
		static readonly List<PendingDialog> pending = new List<PendingDialog>();
		static readonly List<ProgressDialog> busy = new List<ProgressDialog>();
		static TaskCompletionSource<PendingDialog> next;
		static int toastCount;

		/// <summary>Raised (on the showing thread) when a dialog appears.</summary>
		public static event Action<PendingDialog> Shown;
		/// <summary>Raised when a toast appears.</summary>
		public static event Action<string> Toasted;
		/// <summary>Raised on any change: dialogs shown or answered, loading/progress shown, hidden or moved, toasts.</summary>
		public static event Action Changed;

		/// <summary>The oldest unanswered dialog, or null.</summary>
		public static PendingDialog Current { get { lock (gate) return pending.FirstOrDefault(); } }
		public static IReadOnlyList<PendingDialog> Pending { get { lock (gate) return pending.ToArray(); } }
		/// <summary>The loading/progress dialog on top, or null when none is showing.</summary>
		public static ProgressDialog Busy { get { lock (gate) return busy.LastOrDefault(); } }
		public static string BusyTitle => Busy?.Title;
		/// <summary>The top dialog's percent when it is a progress dialog, else null.</summary>
		public static int? BusyPercent => Busy is ProgressDialog b && b.IsProgress ? b.PercentComplete : (int?)null;
		/// <summary>The toast on screen (null once its time is up), and the last one ever shown.</summary>
		public static string Toast { get; private set; }
		public static string LastToast { get; private set; }

		/// <summary>The oldest unanswered dialog, or the next one shown; TimeoutException after timeoutMs.</summary>
		public static async Task<PendingDialog> NextAsync(int timeoutMs = 10000)
		{
			Task<PendingDialog> waiting;
			lock (gate)
			{
				if (pending.Count > 0) return pending[0];
				waiting = (next = next ?? new TaskCompletionSource<PendingDialog>(TaskCreationOptions.RunContinuationsAsynchronously)).Task;
			}
			if (await Task.WhenAny(waiting, Task.Delay(timeoutMs)) != waiting) throw new TimeoutException("No dialog was shown.");
			return await waiting;
		}

		internal static void Add(PendingDialog dialog)
		{
			TaskCompletionSource<PendingDialog> waiter;
			lock (gate) { pending.Add(dialog); waiter = next; next = null; }
			waiter?.TrySetResult(dialog);
			Shown?.Invoke(dialog);
			RaiseChanged();
		}

		internal static bool Remove(PendingDialog dialog)
		{
			lock (gate) if (!pending.Remove(dialog)) return false;
			RaiseChanged();
			return true;
		}

		internal static void Add(ProgressDialog dialog) { lock (gate) busy.Add(dialog); RaiseChanged(); }
		internal static void Remove(ProgressDialog dialog) { lock (gate) busy.Remove(dialog); RaiseChanged(); }

		internal static void ShowToast(string message, int timeoutMillis)
		{
			int mine;
			lock (gate) { Toast = LastToast = message; mine = ++toastCount; }
			Toasted?.Invoke(message);
			RaiseChanged();
			Task.Delay(timeoutMillis).ContinueWith(_ =>
			{
				lock (gate) { if (mine != toastCount) return; Toast = null; }
				RaiseChanged();
			});
		}

		internal static void RaiseChanged() => Changed?.Invoke();
	}

	class TerminalUserDialogs : IUserDialogs
	{
		ProgressDialog loading;

		public void Alert(string message, string title = null, string okText = null) =>
			Alert(new AlertConfig { Message = message, Title = title, OkText = okText ?? "Ok" });

		public async void Alert(AlertConfig config)
		{
			await new PendingDialog(DialogKind.Alert, config.Title, config.Message, null, null, config.OkText ?? "Ok").Result;
			config.OnOk?.Invoke();
		}

		public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
			new PendingDialog(DialogKind.Alert, title, message, null, cancelToken, okText ?? "Ok").Result;

		public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
		{
			var dialog = new PendingDialog(DialogKind.Confirm, title, message, cancelText ?? "Cancel", cancelToken, okText ?? "Ok");
			return await dialog.Result == dialog.Buttons[0];
		}

		public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons) =>
			new PendingDialog(DialogKind.ActionSheet, title, null, cancel, cancelToken, buttons.Concat(new[] { destructive }).Where(b => b != null).ToArray()).Result;

		public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null) =>
			Open(new ProgressDialog(title, false, onCancel, cancelText), show);

		public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null) =>
			Open(new ProgressDialog(title, true, onCancel, cancelText), show);

		static ProgressDialog Open(ProgressDialog dialog, bool show)
		{
			if (show) dialog.Show();
			return dialog;
		}

		public void ShowLoading(string title = null, MaskType? maskType = null)
		{
			loading?.Hide();
			loading = (ProgressDialog)Loading(title, null, null, true, maskType);
		}

		public void HideLoading() => loading?.Hide();

		public void ShowSuccess(string message, int timeoutMillis = 2000) => DialogHost.ShowToast(message, timeoutMillis);
	}
}
