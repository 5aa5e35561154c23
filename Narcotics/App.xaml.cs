/*
 * Picks the startup screen: the main page when the EULA table already holds a row, otherwise the
 * EULA page, each wrapped in a navigation page.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Narcotics
{
    public partial class App : Application
    {
        EULADatabase eULADatabase;

        public App()
        {
            InitializeComponent();
            eULADatabase = new EULADatabase();
            // ToList loads every matching row before Any checks for one, and the rows' contents
            // are never inspected.
            if (eULADatabase.GetEULA("select * from EULA").ToList().Any())
            {
                MainPage = new NavigationPage(new MainPage());
            }
            else
            {
                MainPage = new NavigationPage(new EULAPage());
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
