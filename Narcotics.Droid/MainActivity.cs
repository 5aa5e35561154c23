/*
 * Hosts the shared App in an Android activity, initializing Xamarin.Essentials and Xamarin.Forms
 * with it before LoadApplication.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Narcotics.Droid
{
    [Activity(Label = "Narcotics", Icon = "@drawable/Narcoticsicon", Theme = "@style/MainTheme",
                ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
