// Stands in for the Android main looper and the platform services Xamarin.Forms.Platform.Android installs
// (AndroidPlatformServices, device info, system resources, the Application.Properties store), and for
// Xamarin.Insights: a headless Forms platform whose UI thread is one dedicated main-loop thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.OS
{
	// The app's main (UI) thread: callbacks run one at a time, and awaits on it come back to it.
	public static class MainLoop
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly Thread thread;
		public static event Action<Exception> Crashed;

		static MainLoop()
		{
			thread = new Thread(() =>
			{
				SynchronizationContext.SetSynchronizationContext(new LoopContext());
				foreach (var action in queue.GetConsumingEnumerable())
				{
					try { action(); }
					catch (Exception e) { Console.Error.WriteLine("main loop: " + e); Crashed?.Invoke(e); }
				}
			}) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		class LoopContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
			public override void Send(SendOrPostCallback d, object state) { if (IsMainThread) d(state); else InvokeAsync(() => d(state)).Wait(); }
			public override SynchronizationContext CreateCopy() => this;
		}

		public static bool IsMainThread => Thread.CurrentThread == thread;
		public static void Post(Action action) => queue.Add(action);

		public static Task<T> InvokeAsync<T>(Func<Task<T>> func)
		{
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(async () => { try { done.SetResult(await func()); } catch (Exception e) { done.SetException(e); } });
			return done.Task;
		}

		public static Task InvokeAsync(Func<Task> func) => InvokeAsync(async () => { await func(); return true; });
		public static Task<T> InvokeAsync<T>(Func<T> func) => InvokeAsync(() => Task.FromResult(func()));
		public static Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return Task.CompletedTask; });

		// Runs on the main loop and waits for the end; not to be called from the main loop itself.
		public static void Run(Func<Task> func) => InvokeAsync(func).GetAwaiter().GetResult();
		public static T Run<T>(Func<T> func) => InvokeAsync(func).GetAwaiter().GetResult();
		public static void Run(Action action) => InvokeAsync(action).GetAwaiter().GetResult();
	}
}

namespace Xamarin.Forms.Platform.Android
{
	using global::Android.OS;

	public class HeadlessPlatform : IPlatformServices
	{
		public static Uri LastOpenedUri { get; private set; }

		internal static void Install()
		{
			Device.PlatformServices = new HeadlessPlatform();
			Device.Info = new ScreenInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Ticker.SetDefault(new LoopTicker());
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
			DependencyService.Register<IDeserializer, PropertiesFile>();
		}

		public bool IsInvokeRequired => !MainLoop.IsMainThread;
		public string RuntimePlatform => Device.Android;
		/// <summary>
		/// This is always Light here; on Android the theme follows the device's night mode setting.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;
		public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
		public Ticker CreateTicker() => new LoopTicker();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
		public Color GetNamedColor(string name) => Color.Default;
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
			new Dictionary<NamedSize, double> { [NamedSize.Micro] = 10, [NamedSize.Small] = 14, [NamedSize.Medium] = 17, [NamedSize.Large] = 22,
				[NamedSize.Body] = 16, [NamedSize.Header] = 96, [NamedSize.Title] = 24, [NamedSize.Subtitle] = 16, [NamedSize.Caption] = 12 }.TryGetValue(size, out var v) ? v : 14;
		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			var response = await new HttpClient().GetAsync(uri, cancellationToken);
			return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
		}
		public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
		/// <summary>
		/// No activity is started: the link is only kept in LastOpenedUri and written to standard
		/// error, where Android would open it with a view intent.
		/// </summary>
		public void OpenUriAction(Uri uri) { LastOpenedUri = uri; Console.Error.WriteLine("opened " + uri); }
		// Repeats on the main loop while the callback returns true.
		public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.Post(async () => { do await Task.Delay(interval); while (callback()); });
		public void QuitApplication() { }
		// No text is measured: a view asks for one line per 40 characters of text, 16 units high.
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView as Entry)?.Text ?? "";
			var width = Math.Min(text.Length * 8, double.IsInfinity(widthConstraint) ? 360 : widthConstraint);
			return new SizeRequest(new Size(width, 16 * Math.Max(1, Math.Ceiling(text.Length * 8 / Math.Max(1, width)))));
		}

		class ScreenInfo : DeviceInfo
		{
			static readonly global::Android.Util.DisplayMetrics metrics = global::Android.App.Application.Context.Resources.DisplayMetrics;
			public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
			public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
			public override double ScalingFactor => metrics.Density;
		}

		class LoopTicker : Ticker
		{
			int generation;
			protected override void EnableTimer()
			{
				var mine = ++generation;
				MainLoop.Post(async () => { while (mine == generation) { await Task.Delay(16); if (mine == generation) SendSignals(); } });
			}
			protected override void DisableTimer() => generation++;
		}

		// The app's isolated storage (the image cache): a folder in the app's data folder.
		class Store : IIsolatedStorageFile
		{
			static string Full(string path) => Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, "isolated", path);
			public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTimeUtc(Full(path)));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
		}

		class SystemResources : ISystemResourcesProvider
		{
			/// <summary>
			/// This dictionary is empty here, so the Device.Styles keys resolve to nothing; the
			/// Android provider fills them with text styles.
			/// </summary>
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		// Application.Properties in the app's data folder, so they outlive the process.
		class PropertiesFile : IDeserializer
		{
			static string FilePath => Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, "PropertyStore.forms");
			static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

			public Task<IDictionary<string, object>> DeserializePropertiesAsync()
			{
				lock (serializer)
				{
					if (!File.Exists(FilePath)) return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
					using (var stream = File.OpenRead(FilePath))
						return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
				}
			}

			public Task SerializePropertiesAsync(IDictionary<string, object> properties)
			{
				lock (serializer)
				{
					using (var stream = File.Create(FilePath + ".tmp"))
						serializer.WriteObject(stream, new Dictionary<string, object>(properties));
					File.Move(FilePath + ".tmp", FilePath, true);
				}
				return Task.CompletedTask;
			}
		}
	}
}

namespace Xamarin
{
	// Crash reports are files in the app's data folder; a crash within a minute of Initialize counts as a startup crash.
	public static class Insights
	{
		static DateTime started;
		static string Folder => Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, "insights");
		public static string ApiKey { get; private set; }
		public static event EventHandler<bool> HasPendingCrashReport;

		public static void Initialize(string apiKey, global::Android.Content.Context appContext, bool ensureStartupCrashReport = true)
		{
			if (ApiKey == null)
			{
				global::Android.OS.MainLoop.Crashed += Report;
				AppDomain.CurrentDomain.UnhandledException += (s, e) => Report((Exception)e.ExceptionObject);
			}
			ApiKey = apiKey;
			started = DateTime.UtcNow;
			var pending = Directory.Exists(Folder) ? Directory.GetFiles(Folder) : new string[0];
			if (pending.Length > 0) HasPendingCrashReport?.Invoke(null, pending.Any(f => f.EndsWith(".startup")));
		}

		/// <summary>
		/// Nothing is sent anywhere: the report only becomes a file named by the current ticks,
		/// whereas Xamarin.Insights uploads reports to its service.
		/// </summary>
		static void Report(Exception e) =>
			File.WriteAllText(Path.Combine(Directory.CreateDirectory(Folder).FullName, DateTime.UtcNow.Ticks + ((DateTime.UtcNow - started).TotalSeconds < 60 ? ".startup" : ".crash")), e.ToString());

		public static Task PurgePendingCrashReports()
		{
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			return Task.CompletedTask;
		}
	}
}
