// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, not served): Forms.Init,
// FormsAppCompatActivity and the platform services Xamarin.Forms needs to run pages on the device stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public Application Application { get; private set; }

        // Alerts (AlertArguments) and action sheets (ActionSheetArguments) open on this activity,
        // oldest first, until the user answers them through their SetResult.
        public List<object> Dialogs { get; } = new List<object>();

        protected void LoadApplication(Application application)
        {
            Application = application;
            Application.SetCurrentApplication(application);
            // Pages show (and so may open dialogs) once the platform renders them: all of the tree.
            Render(application);
            application.DescendantAdded += (sender, e) => Render(e.Element);
            application.PropertyChanged += (sender, e) => { if (e.PropertyName == "MainPage") Render(application.MainPage); };
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, alert) => Dialogs.Add(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, sheet) => Dialogs.Add(sheet));
        }

        static void Render(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                Render(child);
        }

        public override void OnBackPressed()
        {
            if (Application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }

    class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Gives an empty dictionary in this stub, unlike Xamarin.Forms on Android, which supplies
        /// the Device.Styles entries such as BodyStyle.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, whereas Xamarin.Forms on Android follows the device's night
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(_ => action(), null);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        // Android's sizes in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws in this stub, unlike Xamarin.Forms on Android, which returns the app's isolated
        /// storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the device stand-in");

        public void OpenUriAction(Uri uri) => throw new NotSupportedException("no browser on the device stand-in");

        /// <summary>
        /// Throws in this stub; Xamarin.Forms on Android runs the callback every interval until it
        /// returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException("no timers on the device stand-in");

        public Ticker CreateTicker() => throw new NotSupportedException("no animation ticker on the device stand-in");

        public void QuitApplication() => throw new NotSupportedException();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException("no native views on the device stand-in");
    }
}
