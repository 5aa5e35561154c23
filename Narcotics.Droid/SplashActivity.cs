using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace Narcotics.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true,
                ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class SplashActivity : Activity
    {
        /// <summary>
        /// To show a splashscreen(This splash screen is shown when the app is first starting.)
        /// </summary>
        /// <param name="savedInstanceState"></param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            StartActivity(typeof(MainActivity));

            // Blocks the UI thread for a second after MainActivity is already requested, keeping
            // the splash theme visible until it finishes.
            Thread.Sleep(1000);
            Finish();
            // Zero animations remove the transition so the splash disappears without a visible
            // slide or fade.
            OverridePendingTransition(0, 0);
        }
    }
}
