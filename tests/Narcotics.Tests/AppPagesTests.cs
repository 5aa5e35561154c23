/*
 * Drives the reporting app through typed commands on an AndroidHost.Phone. Each test starts from a
 * fresh install that is already past the licence page, taps home tiles, tabs and buttons, and
 * checks the text the phone returns for the page, its dialogs and the mail it sends. Results are
 * matched on exact substrings, so the line breaks and spacing of the rendered page are part of
 * what is checked.
 */
using System.IO;
using Xunit;

namespace Narcotics.Tests
{
    // The three tabs and the report page, driven by typed taps as in the host.
    public class AppPagesTests
    {
        /// <summary>
        /// Every test here needs the accepted state, so this helper launches a fresh install and
        /// taps Accept before handing the phone back; AppStartTests covers the licence page itself.
        /// </summary>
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
                // Each tile opens the same report page with the tile's title under the heading;
                // the trailing space after the details hint is part of the rendered text.
                Assert.Contains($"== Report ==\n  {tile}\n  (Details of the suspect / incident) \n  [Take Photo]\n  [Choose Photo]\n  [Send]", phone.Do("tap " + tile));
                phone.Do("back");
            }

            phone.Do("tap Selling of Drugs");
            // Send with no details written raises an alert instead of leaving the page; answering
            // OK dismisses it and leaves the AddSuspectDetailsPage showing its empty form again.
            Assert.Contains("-- Drug Free Landaria --\nPlease write the details before sending.\nanswer: OK", phone.Do("tap Send"));
            Assert.Contains("(Details of the suspect / incident) \n", phone.Do("OK"));
            Assert.IsType<AddSuspectDetailsPage>(phone.Page());

            phone.Do("back");
            // After the language is switched in About Us, the same tile, page and alert appear in
            // the other language, so their titles and messages follow the language chosen.
            phone.Do("tab About Us");
            phone.Do("tap Change language");
            phone.Do("Yes");
            Assert.Contains("== सूचना दें ==\n  मादक पदार्थ की बिक्री\n  (संदिग्ध / घटना का विवरण) \n  [फोटो खींचें]\n  [फोटो चुनें]\n  [भेजें]", phone.Do("tap मादक पदार्थ की बिक्री"));
            Assert.Contains("-- नशा मुक्त प्रदेश --\nकृपया भेजने से पहले विवरण लिखें।\nanswer: ठीक है", phone.Do("tap भेजें"));
        }

        [Fact]
        public void AReportWithAChosenPhotoIsMailedToTheBureauAndThePageCloses()
        {
            var phone = Accepted();
            // The photo gets its own temp folder, so its full path is unique per run; the four
            // bytes only give the file some content.
            var photo = Path.Combine(Directory.CreateTempSubdirectory("narcotics-photo").FullName, "van.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            phone.Do("tap Storage Of Drugs");
            phone.Do("type Details white van unloading boxes at night");
            // Choose Photo makes the phone prompt for a file path; answering with the path makes
            // the page show it as its image.
            Assert.EndsWith("[Send]\n(phone) photo file, empty to cancel:\n", phone.Do("tap Choose Photo"));
            Assert.Contains($"  image: {photo}\n", phone.Do(photo));
            // A cancelled camera keeps the photo chosen before.
            phone.Do("tap Take Photo");
            Assert.Contains($"  image: {photo}\n", phone.Do(""));

            // Send mails the tile's title as subject, the typed details as body and only the file
            // name of the attachment, then closes the report and returns to MainPage.
            Assert.StartsWith("(phone) mail to bureau@police.example, subject 'Storage Of Drugs': white van unloading boxes at night; attached: van.jpg\n== Northvale Constabulary ==\n", phone.Do("tap Send"));
            Assert.IsType<MainPage>(phone.Page());
        }

        [Fact]
        public void AboutUsSwitchesTheLanguageBothWaysWithGuidelinesFollowing()
        {
            var phone = Accepted();
            // Guidelines is a web page loaded from the app's assets; About Us lists the contact
            // texts, two images and three buttons.
            Assert.Contains("web page at file:///android_asset/: Important Information", phone.Do("tab Guidelines"));
            Assert.Contains("  Contact : Landaria Pradesh Police\n  or Email Us : bureau(at)police(dot)example\n  image: Callus\n  [Call Us]\n  image: Web\n  [OurWebsite]\n  [Change language]", phone.Do("tab About Us"));

            // Call Us offers two numbers, and picking Mobile opens a tel: link with a prefix in
            // front of the number.
            Assert.Contains("-- Call HP Narcotics --\nanswer: 📞 Mobile: 5550100100 | ☎ Phone: 5550100200 | Cancel", phone.Do("tap Call Us"));
            Assert.StartsWith("(phone) opens tel:+915550100100\n", phone.Do("Mobile"));

            Assert.Contains("-- Drug Free Landaria --\nAre You Sure you Want to Change Language From English To हिंदी\nanswer: Yes | No", phone.Do("tap Change language"));
            // Answering No keeps the language and stores nothing, so About Us stays selected and
            // the MyData table stays empty.
            Assert.Contains("tabs: Infom | Guidelines | *About Us*", phone.Do("No"));
            Assert.Empty(new MyDataDatabase().GetMyData("Select LanguageSelected from MyData"));

            phone.Do("tap Change language");
            // Yes switches to the other language and returns to the first tab; after switching
            // back, the table holds exactly one row, and it says English.
            Assert.Contains("tabs: *सूचना* | दिशा-निर्देश | हमारे बारे", phone.Do("Yes"));
            Assert.Contains("web page at file:///android_asset/: महत्वपूर्ण जानकारी", phone.Do("tab दिशा-निर्देश"));
            Assert.Contains("  संपर्क करें: हिमाचल प्रदेश पुलिस", phone.Do("tab हमारे बारे"));
            Assert.Contains("answer: हाँ | नहीं", phone.Do("tap भाषा बदलें"));
            Assert.Contains("tabs: *Infom* | Guidelines | About Us", phone.Do("हाँ"));
            Assert.Equal("English", Assert.Single(new MyDataDatabase().GetMyData("Select LanguageSelected from MyData")).LanguageSelected);
        }
    }
}
