/*
 * Builds a tabbed main page whose three tab titles are English or Hindi, chosen from the language
 * stored in the first MyData row; the click handler rebuilds the page so a changed choice shows.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Narcotics
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : TabbedPage
	{
		public MyDataDatabase myDataDatabase;
		public MainPage()
		{
			InitializeComponent();
			myDataDatabase = new MyDataDatabase();
			var myData = myDataDatabase.GetMyData("Select LanguageSelected from MyData").ToList();
			// An empty table, or any stored value other than "Hindi", falls back to the English
			// titles.
			if (myData.Count ==0 ||  myData.ElementAt(0).LanguageSelected != "Hindi")
			{
				Children.Add(new HomePage { Title = "Infom" });
				Children.Add(new ReportPage { Title = "Guidelines" });
				Children.Add(new AboutUsPage { Title = "About Us" });
			}
			else
			{
				Children.Add(new HomePage { Title = "सूचना" });
				Children.Add(new ReportPage { Title = "दिशा-निर्देश" });
				Children.Add(new AboutUsPage { Title = "हमारे बारे" });
			}
			

		}

		void Handle_Clicked(object sender, System.EventArgs e)
		{
			// A fresh MainPage rereads the stored language.
			Application.Current.MainPage = new NavigationPage(new MainPage());
		}
	}
}
