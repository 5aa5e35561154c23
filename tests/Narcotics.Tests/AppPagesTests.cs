using Xunit;

namespace Narcotics.Tests
{
    // The three tabs and the report page, driven by typed taps as in the host.
    public class AppPagesTests
    {
        static AndroidHost.Phone Accepted()
        {
            var phone = AppStartTests.FreshInstall();
            phone.Launch();
            phone.Do("tap Accept");
            return phone;
        }

        [Fact]
        public void EachHomeTileOpensTheReportPageWhichRefusesAnEmptyReport()
        {
            var phone = Accepted();
            foreach (var tile in new[] { "Shipment Coming / Going", "Storage Of Drugs", "Usages of Drugs", "Selling of Drugs", "Promoting Drugs Usage", "Others (Not in list)" })
            {
                Assert.Contains($"== Report ==\n  {tile}\n  (Details of the suspect / incident) \n  [Take Photo]\n  [Choose Photo]\n  [Send]", phone.Do("tap " + tile));
                phone.Do("back");
            }

            phone.Do("tap Selling of Drugs");
            Assert.Contains("-- Drug Free Landaria --\nPlease write the details before sending.\nanswer: OK", phone.Do("tap Send"));
            Assert.Contains("(Details of the suspect / incident) \n", phone.Do("OK"));
            Assert.Contains("(Details of the suspect / incident) van at the school gate", phone.Do("type Details van at the school gate"));
            Assert.IsType<AddSuspectDetailsPage>(phone.Page());

            phone.Do("back");
            phone.Do("tab About Us");
            phone.Do("tap Change language");
            phone.Do("Yes");
            Assert.Contains("== सूचना दें ==\n  मादक पदार्थ की बिक्री\n  (संदिग्ध / घटना का विवरण) \n  [फोटो खींचें]\n  [फोटो चुनें]\n  [भेजें]", phone.Do("tap मादक पदार्थ की बिक्री"));
            Assert.Contains("-- नशा मुक्त प्रदेश --\nकृपया भेजने से पहले विवरण लिखें।\nanswer: ठीक है", phone.Do("tap भेजें"));
        }

        [Fact]
        public void AboutUsSwitchesTheLanguageBothWaysWithGuidelinesFollowing()
        {
            var phone = Accepted();
            Assert.Contains("web page at file:///android_asset/: Important Information", phone.Do("tab Guidelines"));
            Assert.Contains("  Contact : Landaria Pradesh Police\n  or Email Us : bureau(at)police(dot)example\n  [Call Us]\n  [OurWebsite]\n  [Change language]", phone.Do("tab About Us"));

            Assert.Contains("-- Call HP Narcotics --\nanswer: 📞 Mobile: 5550100100 | ☎ Phone: 5550100200 | Cancel", phone.Do("tap Call Us"));
            Assert.DoesNotContain("!", phone.Do("Cancel"));

            Assert.Contains("-- Drug Free Landaria --\nAre You Sure you Want to Change Language From English To हिंदी\nanswer: Yes | No", phone.Do("tap Change language"));
            Assert.Contains("tabs: Infom | Guidelines | *About Us*", phone.Do("No"));
            Assert.Empty(new MyDataDatabase().GetMyData("Select LanguageSelected from MyData"));

            phone.Do("tap Change language");
            Assert.Contains("tabs: *सूचना* | दिशा-निर्देश | हमारे बारे", phone.Do("Yes"));
            Assert.Contains("web page at file:///android_asset/: महत्वपूर्ण जानकारी", phone.Do("tab दिशा-निर्देश"));
            Assert.Contains("  संपर्क करें: हिमाचल प्रदेश पुलिस", phone.Do("tab हमारे बारे"));
            Assert.Contains("answer: हाँ | नहीं", phone.Do("tap भाषा बदलें"));
            Assert.Contains("tabs: *Infom* | Guidelines | About Us", phone.Do("हाँ"));
            Assert.Equal("English", Assert.Single(new MyDataDatabase().GetMyData("Select LanguageSelected from MyData")).LanguageSelected);
        }
    }
}
