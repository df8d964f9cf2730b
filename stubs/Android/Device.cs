// Stands in for Mono.Android's Android.App, Android.Content (.PM, .Res), Android.OS, Android.Net, Android.Runtime,
// Android.Util and Java.* types the Droid head uses: one in-process device whose state (posted notifications,
// wake locks, started services, the action bar icon) stays readable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Java.Lang { public class Object { } }
namespace Java.Security { public class GeneralSecurityException : System.Exception { } }
namespace Java.IO { public class File : Java.Lang.Object { public File(string path) { AbsolutePath = path; } public string AbsolutePath { get; } } }
namespace Android.Runtime { [AttributeUsage(AttributeTargets.All)] public sealed class PreserveAttribute : Attribute { } }
namespace Android.Util
{
	/// <summary>
	/// Writes to standard error instead of logcat and always returns 0, whereas Android's Log.i
	/// returns the number of bytes written.
	/// </summary>
	public static class Log { public static int Info(string tag, string msg) { Console.Error.WriteLine(tag + ": " + msg); return 0; } }
	// The stand-in phone's screen: 1080x1920 pixels at 3 pixels per density-independent unit.
	public class DisplayMetrics : Java.Lang.Object { public int WidthPixels { get; } = 1080; public int HeightPixels { get; } = 1920; public float Density { get; } = 3; }
}
namespace Android.Support.V4.Content { public static class ContextCompat { } }
namespace Android { public sealed class Resource { public sealed class Color { public const int Transparent = 17170445; } } }

namespace Android.Content.PM
{
	[Flags] public enum ConfigChanges { KeyboardHidden = 32, Orientation = 128, ScreenSize = 1024 }
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

	public class PackageManager : Java.Lang.Object
	{
		// The launch intent names the activity marked MainLauncher, as the manifest built from [Activity] would.
		public Intent GetLaunchIntentForPackage(string packageName)
		{
			var main = Context.AppTypes().FirstOrDefault(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
			if (main == null || packageName != Context.Manifest.PackageName) return null;
			var intent = new Intent(Intent.ActionMain).SetClass(null, main);
			intent.Categories.Add(Intent.CategoryLauncher);
			return intent;
		}
	}
}

namespace Android.Content.Res
{
	// The app's Assets folder, copied beside the program.
	public class AssetManager : Java.Lang.Object
	{
		public string Root { get; }
		public AssetManager(string root) { Root = root; }
		public Stream Open(string fileName) => File.OpenRead(Path.Combine(Root, fileName));
		public string[] List(string path) => Directory.GetFiles(Path.Combine(Root, path)).Select(Path.GetFileName).ToArray();
	}

	// Resource ids are the constants of the app's Resource class; each names a file under Resources/<kind>/.
	public class Resources : Java.Lang.Object
	{
		/// <summary>
		/// Returns only "kind/name" with the kind lower-cased, whereas Android gives
		/// "package:type/entry", and a missing id throws a plain Exception instead of
		/// Resources.NotFoundException.
		/// </summary>
		public string GetResourceName(int id) => Context.AppTypes().Where(t => t.DeclaringType?.Name == "Resource")
			.SelectMany(t => t.GetFields().Where(f => f.IsLiteral && (int)f.GetRawConstantValue() == id).Select(f => t.Name.ToLowerInvariant() + "/" + f.Name))
			.FirstOrDefault() ?? throw new Exception("Resources$NotFoundException: resource ID #0x" + id.ToString("x"));
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
		public Stream OpenRawResource(int id)
		{
			var name = GetResourceName(id).Split('/');
			return File.OpenRead(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", name[0]), name[1] + ".*").First());
		}
	}
}

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification", PowerService = "power", VibratorService = "vibrator";
		static readonly Dictionary<string, object> services = new Dictionary<string, object> { [NotificationService] = new Android.App.NotificationManager(), [PowerService] = new PowerManager(), [VibratorService] = new Vibrator() };
		internal static (string PackageName, string Path) Manifest = ReadManifest();

		static (string, string) ReadManifest()
		{
			var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
			return (File.Exists(path) ? (string)XDocument.Load(path).Root.Attribute("package") : null, path);
		}

		internal static IEnumerable<Type> AppTypes() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetName().Name.StartsWith("Fentadex")).SelectMany(a => a.GetTypes());

		public virtual Context ApplicationContext => Android.App.Application.Context;
		public string PackageName => Manifest.PackageName;
		public PackageManager PackageManager { get; } = new PackageManager();
		public AssetManager Assets { get; } = new AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));
		public Resources Resources { get; } = new Resources();
		// The app's private data folder: FENTADEX_DATA_DIR, or a Fentadex folder under the user's application data.
		public Java.IO.File FilesDir
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("FENTADEX_DATA_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Fentadex");
				return new Java.IO.File(Directory.CreateDirectory(dir).FullName);
			}
		}

		public object GetSystemService(string name) => services.TryGetValue(name, out var s) ? s : null;

		// An IntentService handles its intents one at a time on a worker thread.
		public void StartService(Intent intent)
		{
			// Creates a new service instance for each intent and queues the work of every
			// IntentService type on one shared task chain, whereas Android keeps one running
			// instance with its own worker thread per service.
			var service = (Android.App.IntentService)Activator.CreateInstance(intent.Component);
			lock (services) Android.App.IntentService.Work = Android.App.IntentService.Work.ContinueWith(_ => service.Handle(intent), TaskScheduler.Default);
		}

		// An explicit intent goes to its receiver; otherwise to every receiver whose [IntentFilter] lists the action.
		public void SendBroadcast(Intent intent)
		{
			// Delivers synchronously before returning and matches only on the action, ignoring
			// categories and data scheme; Android's sendBroadcast is asynchronous and matches the
			// whole filter.
			var receivers = intent.Component != null ? new[] { intent.Component }
				: AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
			foreach (var type in receivers.ToList())
				((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(this, intent);
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN", ActionView = "android.intent.action.VIEW", ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string CategoryDefault = "android.intent.category.DEFAULT", CategoryBrowsable = "android.intent.category.BROWSABLE", CategoryLauncher = "android.intent.category.LAUNCHER";
		public Intent() { }
		public Intent(string action, Android.Net.Uri data = null) { Action = action; Data = data; }
		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public Bundle Extras { get; private set; }
		public Type Component { get; private set; }
		public ICollection<string> Categories { get; } = new List<string>();
		public Intent SetClass(Context packageContext, Type type) { Component = type; return this; }
		public Intent PutExtra(string name, string value) { (Extras = Extras ?? new Bundle()).PutString(name, value); return this; }
		public string GetStringExtra(string name) => Extras?.GetString(name);
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public Android.App.Result ResultCode { get; private set; }
		public string ResultData { get; private set; }
		public Bundle ResultExtras { get; private set; }
		public abstract void OnReceive(Context context, Intent intent);
		public void SetResult(Android.App.Result code, string data, Bundle extras) { ResultCode = code; ResultData = data; ResultExtras = extras; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>();
		public void PutString(string key, string value) => values[key] = value;
		public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
		public ICollection<string> KeySet() => values.Keys;
	}

	public class Vibrator : Java.Lang.Object
	{
		public List<long> Vibrations { get; } = new List<long>();
		/// <summary>
		/// Only records the length; nothing vibrates.
		/// </summary>
		public void Vibrate(long milliseconds) { lock (Vibrations) Vibrations.Add(milliseconds); }
	}

	[Flags] public enum WakeLockFlags { Partial = 1 }

	public class PowerManager : Java.Lang.Object
	{
		public List<WakeLock> WakeLocks { get; } = new List<WakeLock>();
		public static PowerManager FromContext(Context context) => (PowerManager)context.GetSystemService(Context.PowerService);
		public WakeLock NewWakeLock(WakeLockFlags flags, string tag) { var l = new WakeLock { Flags = flags, Tag = tag }; lock (WakeLocks) WakeLocks.Add(l); return l; }

		public class WakeLock : Java.Lang.Object
		{
			int count;
			public WakeLockFlags Flags { get; internal set; }
			public string Tag { get; internal set; }
			public bool IsHeld => count > 0;
			public void Acquire() { lock (this) count++; }
			/// <summary>
			/// Keeps Android's under-lock check but throws InvalidOperationException instead of a
			/// RuntimeException, and acquiring keeps nothing awake.
			/// </summary>
			public void Release() { lock (this) { if (count == 0) throw new InvalidOperationException("WakeLock under-locked " + Tag); count--; } }
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly System.Uri uri;
		Uri(string s) { uri = new System.Uri(s); }
		public static Uri Parse(string uriString) => new Uri(uriString);
		public string Scheme => uri.Scheme;
		public string Host => uri.Host;
		public string GetQueryParameter(string key) => uri.Query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2))
			.Where(p => System.Uri.UnescapeDataString(p[0]) == key).Select(p => p.Length > 1 ? System.Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "").FirstOrDefault();
		public override string ToString() => uri.OriginalString;
	}
}

// Google Play services' GCM instance id: one token per installation, kept in the app's data folder.
namespace Android.Gms.Gcm { public static class GoogleCloudMessaging { public const string InstanceIdScope = "GCM"; } }
namespace Android.Gms.Gcm.Iid
{
	public class InstanceID : Java.Lang.Object
	{
		Context context;
		public static InstanceID GetInstance(Context context) => new InstanceID { context = context };
		public string GetToken(string authorizedEntity, string scope)
		{
			var file = Path.Combine(context.FilesDir.AbsolutePath, "gcm-" + authorizedEntity + "-" + scope);
			if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			return File.ReadAllText(file);
		}
	}
}

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label, Icon, Theme;
		public bool MainLauncher;
		public ConfigChanges ConfigurationChanges;
		public ScreenOrientation ScreenOrientation;
		public SoftInput WindowSoftInputMode;
	}

	[AttributeUsage(AttributeTargets.Class)] public sealed class ServiceAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class BroadcastReceiverAttribute : Attribute { }

	public class Application : Context
	{
		public static Context Context { get; } = new Application();
	}

	public class ActionBar : Java.Lang.Object
	{
		public Android.Graphics.Drawables.Drawable Icon { get; private set; }
		public void SetIcon(Android.Graphics.Drawables.Drawable icon) => Icon = icon;
	}

	// The lifecycle calls Android makes on an activity; the host (launcher, tests) drives them through Perform*.
	public class Activity : Context
	{
		public Intent Intent { get; set; } = new Intent(Intent.ActionMain);
		public ActionBar ActionBar { get; } = new ActionBar();
		public bool IsFinishing { get; private set; }
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStop() { }
		protected virtual void OnRestart() { }
		public virtual void OnBackPressed() => Finish();
		/// <summary>
		/// Calls only OnStop, and does so at once, whereas Android later runs onPause, onStop and
		/// onDestroy on the main thread.
		/// </summary>
		public void Finish() { if (!IsFinishing) { IsFinishing = true; OnStop(); } }
		public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
		public void PerformStop() => OnStop();
		public void PerformRestart() => OnRestart();
	}

	public class Service : Context { }

	public abstract class IntentService : Service
	{
		// The worker queue of every IntentService; await it to see the handled intents through.
		public static Task Work { get; internal set; } = Task.CompletedTask;
		protected abstract void OnHandleIntent(Intent intent);
		internal void Handle(Intent intent) => OnHandleIntent(intent);
	}
}
