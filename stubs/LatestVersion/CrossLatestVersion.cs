// Stand-in for Xam.Plugin.LatestVersion (not served by any registry here): the app's update check
// reads the installed version and asks the store for the latest one. No store can be reached, so
// the store's answer comes from the NARCOTICS_STORE_VERSION environment variable and equals the
// installed version when that is unset.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        string InstalledVersionNumber { get; }
        Task<string> GetLatestVersionNumber();
    }

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new LatestVersionImplementation();
    }

    class LatestVersionImplementation : ILatestVersion
    {
        // The installed version is that of the app assembly asking (set in its project file).
        public string InstalledVersionNumber
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Installed(Assembly.GetCallingAssembly());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<string> GetLatestVersionNumber()
        {
            var store = Environment.GetEnvironmentVariable("NARCOTICS_STORE_VERSION");
            return Task.FromResult(string.IsNullOrEmpty(store) ? Installed(Assembly.GetCallingAssembly()) : store);
        }

        static string Installed(Assembly app)
        {
            var v = app.GetName().Version;
            return $"{v.Major}.{v.Minor}";
        }
    }
}
