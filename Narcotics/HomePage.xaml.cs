/*
 * Builds the home screen: the constructor reads the saved language from the local MyData table,
 * fills every label in Hindi or English, and then starts a version check on the main thread. Six
 * tap handlers each open AddSuspectDetailsPage and pass the text of their own label as the report
 * category, so the category arrives in whichever language is on screen. CallBtn opens the phone
 * dialer for the helpline, and update compares the installed version with the store version and
 * offers to open the store listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.LatestVersion;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Narcotics
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        public string MyIp;
        /// <summary>
        /// Created once in the constructor and used only for the language lookup.
        /// </summary>
        MyDataDatabase myDataDatabase;
        public HomePage()
        {
            InitializeComponent();
            myDataDatabase = new MyDataDatabase();
            List<MyData> result = myDataDatabase.GetMyData("Select LanguageSelected from MyData").ToList();
            // Hindi is used only when the first row holds exactly "Hindi". An empty table or any
            // other value, null included, falls through to English.
            if (result.Count == 0 || result.ElementAt(0).LanguageSelected != "Hindi")
            {
                this.TopLabel.Text = "Report Suspect / Incidence";
                this.OneLbl.Text = "Shipment Coming / Going";
                this.twoLbl.Text = "Storage Of Drugs";
                this.threeLbl.Text = "Usages of Drugs";
                this.fourLbl.Text = "Selling of Drugs";
                this.fiveLbl.Text = "Promoting Drugs Usage";
                this.sixLbl.Text = "Others (Not in list)";
                this.Drugsfree.Text = "Drug Free Landaria";
                this.CallLbl.Text = "You can also call on Toll Free “NASHA NIVARAN” helpline  📞 1908";
            }
            else
            {
                this.TopLabel.Text = "संदिग्ध / घटना के बारे में सूचित करें";
                // The trailing line break is part of the text that one passes on to the next page.
                this.OneLbl.Text = "मादक पदार्थ का आना जाना\n";
                this.twoLbl.Text = "मादक पदार्थों  का भंडारण";
                this.threeLbl.Text = "मादक पदार्थ का उपयोग";
                this.fourLbl.Text = "मादक पदार्थ की बिक्री";
                this.fiveLbl.Text = "मादक पदार्थ का प्रचार";
                this.sixLbl.Text = "अन्य (सूची में नहीं)";
                this.Drugsfree.Text = "नशा मुक्त प्रदेश";
                this.CallLbl.Text = "आप टोल फ्री 'नशा निवारन' हेल्पलाइन 📞 1908 पर भी कॉल कर सकते हैं" ;
            }
          
            // Not awaited, so the constructor returns and the page shows while the check is still
            // running. DisplayAlert inside update is reached from the main thread.
            Device.InvokeOnMainThreadAsync(async () =>
            {
               await update();
            });

        }

        private void CallBtn(object sender, EventArgs e)
        {
            // The call is not awaited, so the handler returns at once.
            Launcher.OpenAsync("tel:1908");
        }

        void one(object sender, EventArgs e)
        {
            
            // The visible label text is the category handed to the next page, so changing a label
            // also changes what is reported.
            Navigation.PushAsync(new AddSuspectDetailsPage(this.OneLbl.Text)); 
        }
        void two(object sender, EventArgs e)
        {
           
            Navigation.PushAsync(new AddSuspectDetailsPage(this.twoLbl.Text));
        }
        void three(object sender, EventArgs e)
        {
           
            Navigation.PushAsync(new AddSuspectDetailsPage(this.threeLbl.Text));
        }
        void four(object sender, EventArgs e)
        {
           
            Navigation.PushAsync(new AddSuspectDetailsPage(this.fourLbl.Text));
        }
        void five(object sender, EventArgs e)
        {
           
            Navigation.PushAsync(new AddSuspectDetailsPage(this.fiveLbl.Text));
        }
        void Six(object sender, EventArgs e)
        {
          
            Navigation.PushAsync(new AddSuspectDetailsPage(this.sixLbl.Text));
        }

        async Task update()
        {
            // Versions compare part by part, so "1.10" is newer than "1.9" and "1.2.3" parses too.
            var currentVersionNumber = Version.Parse(CrossLatestVersion.Current.InstalledVersionNumber);
            // Asks the store for its listed version, which needs network access.
            var latestVersionNumber = Version.Parse(await CrossLatestVersion.Current.GetLatestVersionNumber());

            // When the installed version is equal or newer, nothing is shown.
            if (currentVersionNumber < latestVersionNumber)
            {
                if (await DisplayAlert("New Version", $"There is a new version (v{latestVersionNumber}) of this app available. Would you like to update now?", "Yes", "No"))
                {
                    // Every platform other than Android gets the App Store link.
                    if (Device.RuntimePlatform == "Android")
                    {
                        await Launcher.OpenAsync("https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID&hl=en");
                    }
                    else
                    {
                        await Launcher.OpenAsync("https://apps.apple.com/us/app/YOUR_IOS_APP_ID?ls=1");
                    }
                }
            }
        }
    }
}
