/*
 * Shows contact details for a narcotics bureau in English or Hindi, and lets the user call, email,
 * visit a website or switch language. The constructor reads the saved language from the local
 * MyData table and fills the labels and the dialog strings to match. The tap handlers pass tel:,
 * mailto: or web URIs to the Xamarin.Essentials Launcher. LanguageBtn writes the other language
 * back to the table and rebuilds the app's main page.
 */
namespace Narcotics
{
    using System.Linq;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class AboutUsPage : ContentPage
    {
        /// <summary>
        /// Confirmation dialog texts, set in the constructor and read by LanguageBtn.
        /// </summary>
        private string DialogTitle, Message, Btnone, Btntwo;
        public MyDataDatabase myDataDatabase;

        public AboutUsPage()
        {
            this.InitializeComponent();
            this.myDataDatabase = new MyDataDatabase();
            var mylanguage = this.myDataDatabase.GetMyData(query: "Select LanguageSelected from MyData").ToList();
            // Only a first row holding exactly "Hindi" selects Hindi. An empty table, a null value
            // or any other value shows English.
            if (mylanguage.Count == 0 || mylanguage.ElementAt(index: 0).LanguageSelected != "Hindi")
            {
                this.One.Text = "State Narcotics Crime Control Bureau\nState CID Shimla-9(HP)";
                this.Two.Text = "( Identity of informer would be kept secret and suitable reward will be given in case of seizure )";
                this.Three.Text = "Contact : Landaria Pradesh Police";
                this.emailpolice.Text = "or Email Us : bureau(at)police(dot)example";
                this.Five.Text = "Call Us";
                this.Six.Text = "E-Mail";
                this.Seven.Text = "OurWebsite";
                this.DialogTitle = "Drug Free Landaria";
                // Each language's prompt names the language it switches to. This matches the value
                // LanguageBtn stores for the current language.
                this.Message = "Are You Sure you Want to Change Language From English To हिंदी";
                this.Btnone = "Yes";
                this.Btntwo = "No";
                this.Switchlabel.Text = "Change language";
            }
            else
            {
                this.One.Text = "राज्य नशीले पदार्थ अपराध नियंत्रण ब्यूरो,\nराज्य गुप्तचर विभाग, शिमला -171009";
                this.Two.Text = "(मुखबिर की पहचान गुप्त रखी जाएगी और जब्ती के मामले में उचित इनाम दिया जाएगा)";
                this.Three.Text = "संपर्क करें: हिमाचल प्रदेश पुलिस";
                this.emailpolice.Text = "या हमें ईमेल करें : bureau(at)police(dot)example";
                this.Five.Text = "हमें कॉल करें";
                this.Six.Text = "ईमेल";
                this.Seven.Text = "हमारी वेबसाइट";
                this.DialogTitle = "नशा मुक्त हिमाचल";
                this.Message = "क्या आप सुनिश्चित हैं कि आप भाषा हिंदी से English में  बदलना चाहते हैं";

                this.Btnone = "हाँ";
                this.Btntwo = "नहीं";
                this.Switchlabel.Text = "भाषा बदलें";
            }
        }

        /// <summary>
        /// The launch task is discarded, so the handler returns without waiting for the browser to
        /// open.
        /// </summary>
        private void OurWebSiteAsync(object sender, System.EventArgs e)
        {
            _ = Launcher.OpenAsync(uri: "http://citizenportal.police.example:8080/citizen/allCpoLink.htm");
        }

        private async void OneCallUs(object sender, System.EventArgs e)
        {
            // The action sheet returns the text of the tapped button, so the checks below must
            // match these option strings exactly. Cancelling or dismissing matches neither check,
            // and nothing is dialed.
            var call = await this.DisplayActionSheet(title: "Call HP Narcotics", cancel: "Cancel", destruction: null, "📞 Mobile: 5550100100", "☎ Phone: 5550100200");

            if (call == "📞 Mobile: 5550100100")
            {
                await Launcher.OpenAsync(uri: "tel:+915550100100");
            }
            else if (call == "☎ Phone: 5550100200")
            {
                await Launcher.OpenAsync(uri: "tel:+915550100200");
            }
        }

        private void OneE_Mail(object sender, System.EventArgs e)
        {
            _ = Launcher.OpenAsync(uri: "mailto:bureau@police.example");
        }

        private void CallUs(object sender, System.EventArgs e)
        {
            _ = Launcher.OpenAsync(uri: "tel:+915550100300");
        }

        private void E_Mail(object sender, System.EventArgs e)
        {
            _ = Launcher.OpenAsync(uri: "mailto:helpdesk@portal.example");
        }

        private void OurWebSiteN(object sender, System.EventArgs e)
        {
            _ = Launcher.OpenAsync(uri: "https://portal.example/en-IN/index.html");
        }

        /// <summary>
        /// Reads the current language, asks for confirmation, stores the opposite language, then
        /// restarts navigation.
        /// </summary>
        private async void LanguageBtn(object sender, System.EventArgs e)
        {
            this.myDataDatabase = new MyDataDatabase();
            // The saved value is read before the dialog, so the branch taken reflects the language
            // in effect when the button was tapped.
            var mylanguage = this.myDataDatabase.GetMyData(query: "Select LanguageSelected from MyData").ToList();
            bool confirmed = await this.DisplayAlert(title: this.DialogTitle, message: this.Message, accept: this.Btnone, cancel: this.Btntwo);
            if (confirmed)
            {
                var model = new MyData();
                // An empty table is shown as English by the constructor, so the switch stores
                // Hindi. For example, a fresh install with no rows goes to Hindi.
                if (mylanguage.Count == 0)
                {
                    // Every branch calls DeleteMyData before AddMyData, and only the stored value
                    // differs.
                    this.myDataDatabase.DeleteMyData();
                    model.LanguageSelected = "Hindi";
                    this.myDataDatabase.AddMyData(model);
                }
                else if (mylanguage.ElementAt(index: 0).LanguageSelected == "Hindi")
                {
                    this.myDataDatabase.DeleteMyData();
                    model.LanguageSelected = "English";
                    this.myDataDatabase.AddMyData(model);
                }
                else if (mylanguage.ElementAt(index: 0).LanguageSelected == "English")
                {
                    this.myDataDatabase.DeleteMyData();
                    model.LanguageSelected = "Hindi";
                    this.myDataDatabase.AddMyData(model);
                }
                else if (string.IsNullOrEmpty(value: mylanguage.ElementAt(index: 0).LanguageSelected))
                {
                    this.myDataDatabase.DeleteMyData();
                    model.LanguageSelected = "Hindi";
                    this.myDataDatabase.AddMyData(model);
                }

                // Runs whenever the user confirms. It replaces the whole navigation stack, this
                // page included, with a new MainPage.
                Application.Current.MainPage = new NavigationPage(root: new MainPage());
            }
        }
    }
}
