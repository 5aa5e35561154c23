/*
 * Checks the app's start-up path on a phone built anew for each test. On first launch it shows the
 * splash and the licence page; once the licence is accepted it goes straight to the tabs; and a
 * store-version check runs whenever the tabs open. Each install gets its own configuration folder,
 * so nothing stored carries over between tests.
 */
using System;
using System.IO;
using AndroidHost;
using Xunit;

namespace Narcotics.Tests
{
    // The app on the device stand-in, from its launcher activity, each test on a fresh install.
    public class AppStartTests
    {
        // Android_SQLite keeps the database in ApplicationData, which XDG_CONFIG_HOME places.
        internal static Phone FreshInstall(string storeVersion = null)
        {
            // Each call makes a new temp folder, so a phone built afterwards sees no stored
            // acceptance or language. The variable is process-wide, so it affects every phone
            // created after it is set.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("narcotics-app").FullName);
            // Passing null clears the variable, which the update test treats as having no store
            // version and so showing no update dialog.
            Environment.SetEnvironmentVariable("NARCOTICS_STORE_VERSION", storeVersion);
            return new Phone();
        }

        [Fact]
        public void SplashLeadsToEulaWhereDeclineRefusesAndAcceptOpensTheTabs()
        {
            var phone = FreshInstall();
            Assert.StartsWith("== Northvale Law Enforcement ==", phone.Launch());
            Assert.IsType<EULAPage>(phone.Page());

            var declined = phone.Do("tap Decline");
            // Declining shows an alert, and answering OK leaves the licence page in place.
            Assert.Contains("-- Drug Free Northvale --\nSorry .. You cannot  Use App without accepting the Licence Agreement.\nanswer: OK", declined);
            Assert.Contains("[Accept]", phone.Do("OK"));
            Assert.IsType<EULAPage>(phone.Page());

            Assert.Contains("tabs: *Infom* | Guidelines | About Us", phone.Do("tap Accept"));
        }

        [Fact]
        public void AcceptedAppRestartsStraightToTheTabsAndTheToolbarRebuildsThem()
        {
            var phone = FreshInstall();
            phone.Launch();
            phone.Do("tap Accept");

            // A second Phone over the same install reads the stored acceptance and skips the
            // licence page.
            var restarted = new Phone();
            Assert.Contains("tabs: *Infom* | Guidelines | About Us", restarted.Launch());
            var tabs = restarted.Page();
            restarted.Do("tab About Us");

            // Tapping the toolbar icon rebuilds the tab page as a new object back on the first
            // tab, even though About Us was selected.
            Assert.Contains("tabs: *Infom* | Guidelines | About Us", restarted.Do("tap Narcoticsicon"));
            Assert.NotSame(tabs, restarted.Page());
        }

        [Fact]
        public void UpdateCheckOffersAHigherStoreVersionAndStaysQuietOtherwise()
        {
            var phone = FreshInstall("1.2");
            phone.Launch();
            // A store version of 1.2 is higher than the app's own, so accepting triggers the
            // update dialog; answering Yes opens the store page and closes every dialog.
            Assert.Contains("-- New Version --\nThere is a new version (v1.2) of this app available. Would you like to update now?\nanswer: Yes | No", phone.Do("tap Accept"));
            Assert.StartsWith("(phone) opens https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID&hl=en\n", phone.Do("Yes"));
            Assert.Empty(phone.Activity.Dialogs);

            Environment.SetEnvironmentVariable("NARCOTICS_STORE_VERSION", null);
            // With the variable cleared, the toolbar tap rebuilds the tabs and runs the check
            // again, which now shows nothing.
            phone.Do("tap Narcoticsicon");
            Assert.Empty(phone.Activity.Dialogs);

            // A three-part store version is compared part by part.
            Environment.SetEnvironmentVariable("NARCOTICS_STORE_VERSION", "1.0.1");
            Assert.Contains("There is a new version (v1.0.1)", phone.Do("tap Narcoticsicon"));
        }
    }
}
