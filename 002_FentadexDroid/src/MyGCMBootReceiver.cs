/*
 * Receives boot-completed broadcasts and GCM registration and message broadcasts, takes a partial
 * wake lock, and forwards the same intent to MyIntentService, which handles it off the main
 * thread. The service dispatches on the intent's action. A registration result sends its id to
 * AuthApi, and a message posts a notification that opens the app's launch activity. One static
 * wake lock is shared across calls: each forwarded intent acquires it once, and OnHandleIntent
 * releases it once, so the calls pair up per intent. Boot intents match neither action and only
 * release the lock.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Java.Lang;
using Java.Security;
using Android.Graphics;
using Android.Util;
using Fentadex.Services.Accounts;
using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace Fentadex.Droid
{
	/// <summary>
	/// Hands the push service the boot, and GCM's registration results and messages.
	/// </summary>
	[BroadcastReceiver]
	[IntentFilter (new[] { Intent.ActionBootCompleted })]
	[IntentFilter (new[] { "com.google.android.c2dm.intent.RECEIVE", "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "@PACKAGE_NAME@" })]
    public class MyGCMBootReceiver : BroadcastReceiver 
	{
		public override void OnReceive (Context context, Intent intent)
		{
			MyIntentService.RunIntentInService (context, intent);
			SetResult (Result.Ok, null, null);
		}
	}
		
	[Service] //Must use the service tag
	public class MyIntentService : IntentService
	{
		static PowerManager.WakeLock sWakeLock;
		static object LOCK = new object();

		/// <summary>
		/// The lock guards only the creation of the shared wake lock, so concurrent callers end up
		/// with a single instance.
		/// </summary>
		public static void RunIntentInService (Context context, Intent intent)
		{
			lock (LOCK)
			{
				if (sWakeLock == null)
				{
					// This is called from BroadcastReceiver, there is no init.
					var pm = PowerManager.FromContext (context);
					sWakeLock = pm.NewWakeLock (WakeLockFlags.Partial, "My WakeLock Tag");
				}
			}
			sWakeLock.Acquire ();

			// SetClass retargets the incoming broadcast intent at the service while keeping its
			// action and extras, which OnHandleIntent dispatches on.
			intent.SetClass (context, typeof (MyIntentService));
			context.StartService (intent);
		}

		protected override void OnHandleIntent (Intent intent)
		{
			try
			{
				Context context = ApplicationContext;
				var action = intent.Action;

				if (action.Equals ("com.google.android.c2dm.intent.REGISTRATION"))
				{	
					HandleRegistration (context, intent);
				}
				else if (action.Equals ("com.google.android.c2dm.intent.RECEIVE"))
				{
					HandleMessage(context, intent);
				}
			}
			finally
			{
				// The finally block releases the lock even when handling throws, which balances
				// the Acquire made in RunIntentInService for this intent.
				lock (LOCK)
				{
					//Sanity check for null as this is a public method
					if (sWakeLock != null)
						sWakeLock.Release ();
				}
			}
		}

		void HandleMessage (Context context, Intent intent)
		{
			var msg = intent.Extras.GetString("message");
			var notificationManager = (NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService);
			var launchIntent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
			// Request code 0 with UpdateCurrent reuses one pending intent across messages and
			// refreshes its contents.
			PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, launchIntent, PendingIntentFlags.UpdateCurrent);
		 
			//Create the notification
			//we use the pending intent, passing our ui intent over which will get called
			//when the notification is tapped.
			var notification = new Android.Support.V7.App.NotificationCompat.Builder(context)
				.SetSmallIcon(Resource.Drawable.ic_alerts_24dp)
				.SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.AppIcon))
				.SetContentTitle("Fentadex Alert")
				.SetStyle(new NotificationCompat.BigTextStyle().BigText(msg))
				.SetContentText(msg);
			notification.SetContentIntent(pendingIntent);
			// Because the id is fixed at 1, each new message replaces the previous notification
			// instead of adding another.
			notificationManager.Notify (1, notification.Build ());
		}

        async void HandleRegistration(Context context, Intent intent)
		{
			var registrationId = intent.GetStringExtra("registration_id");
			// A missing or blank id returns early, so the server is only called with a non-empty
			// registration id.
			if (string.IsNullOrWhiteSpace(registrationId))
				return;

			await AuthApi.RegisterDeviceAsync(PlatformType.Google, registrationId);
		}
	}
}
