/*
 * Supplies shared code, through DependencyService, the base URL of the Android app's bundled asset
 * folder.
 */
using Narcotics.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(BaseUrl_Android))]
namespace Narcotics.Droid
{
    public class BaseUrl_Android : IBaseUrl
    {
        public string Get() 
        {
            return "file:///android_asset/";
        }
    }
}
