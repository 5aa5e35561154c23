/*
 * Shows the permissions notice and records the user's choice in the EULA table. Accepting inserts
 * an 'OK' row and replaces the root page with a navigation page over MainPage; declining deletes
 * all rows and shows an alert, leaving the user here.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Narcotics
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EULAPage : ContentPage
    {
        EULADatabase eULADatabase;
            public  EULAPage ()
		{
			InitializeComponent ();
            // Both button handlers depend on this database object.
            eULADatabase = new EULADatabase();
            Lbl_EULA.Text = "Permissions Required for the App:";
            Lbl_Body.Text = "The app needs access of Camera and Photo gallery to send the Photo Captured By you or Selected By you from your device Gallery.";
        }
        private void Accept(object sender,EventArgs e)
        {
            eULADatabase.CustomEULA("insert into eula (ButtonValue) values ('OK')");
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }
        private async void Decline(object sender, EventArgs e)
        {
            eULADatabase.DeleteEULA();
            await DisplayAlert("Drug Free Northvale", "Sorry .. You cannot  Use App without accepting the Licence Agreement.", "OK");
        }
    }
}
