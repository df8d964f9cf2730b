using System;
using System.IO;
using System.Linq;
using Android.OS;
using Fentadex.Launcher;
using Fentadex.Services.Application;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fentadex.Tests
{
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// One stand-in server and one phone for the whole run: the app keeps its state in statics, as
    /// on a device, so every test works the same app, started through MainActivity as the
    /// launcher does.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public const string Password = "Passw0rd!";

        public TestServer Server { get; } = new TestServer();

        public Phone Phone { get; private set; }

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("FENTADEX_SERVER", Server.Url);
            Environment.SetEnvironmentVariable("FENTADEX_DATA_DIR", Directory.CreateTempSubdirectory("fentadex-tests").FullName);
            Launch();
        }

        /// <summary>
        /// Starts MainActivity again, as the launcher would, with a fentadex:// link when given; the
        /// running one is stopped first, as when the user leaves it.
        /// </summary>
        public Phone Launch(string link = null)
        {
            if (Phone != null && !Phone.Asleep)
                Phone.Sleep();
            return Phone = Phone.Start(link);
        }

        /// <summary>Signs out if signed in, then signs in on the sign-in page and waits for the news feed.</summary>
        public void SignIn(string user, string password = Password)
        {
            SignOut();
            Phone.Type("Email or Phone Number", user);
            Phone.Type("Password", password);
            Phone.Tap("SIGN IN");
            Phone.WaitFor("== NEWS ==", 30000);
            Phone.Settle();
        }

        /// <summary>Waits for the session's start-up to end: signed out during it, it would fail behind the next sign-in.</summary>
        public void WaitForStartUp() => MainLoop.InvokeAsync(() => FentadexApp.StartUpOnceAsync()).ContinueWith(t => t.Exception).Wait(30000);

        /// <summary>Signs out through the menu when the app shows the signed-in pages.</summary>
        public void SignOut()
        {
            if (Phone.Settle().Contains("== SignInPage =="))
                return;
            WaitForStartUp();
            Phone.Tap("menu");
            Phone.Tap("Log out");
            // The sign-out question itself, also when another dialog is still open behind it.
            Acr.UserDialogs.DialogHost.Pending.Last(d => d.Title == "Sign out").Answer("Yes");
            Phone.WaitFor("== SignInPage ==", 30000);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
