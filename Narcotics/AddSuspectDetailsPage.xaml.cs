/*
 * Lets the user report a suspect or incident under a given category. The page's texts come in
 * English or Hindi, depending on the stored language choice. A photo can be taken or picked. Send
 * composes an email with the category as subject, the typed details as body and the latest photo
 * attached, then closes the page.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Narcotics
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSuspectDetailsPage : ContentPage
    {
        MyDataDatabase myDataDatabase;
        /// <summary>
        /// Holds the last successful capture or pick; it stays null until one happens, so Send may
        /// mail without an attachment.
        /// </summary>
        FileResult photo;
        /// <summary>
        /// These alert texts are set in the constructor so Send can warn in the same language as
        /// the rest of the page.
        /// </summary>
        string DialogTitle, Message, Btnok;

        public AddSuspectDetailsPage(string category)
        {
            InitializeComponent();
            myDataDatabase = new MyDataDatabase();
            var myData = myDataDatabase.GetMyData("Select LanguageSelected from MyData").ToList();
            Lbl_Category.Text = category;
            // Only the first row counts; no rows, or any value other than "Hindi", gives the
            // English texts.
            if (myData.Count == 0 || myData.ElementAt(0).LanguageSelected != "Hindi")
            {
                Title = "Report";
                Txt_Details.Placeholder = "Details of the suspect / incident";
                Btn_Camera.Text = "Take Photo";
                Btn_Gallery.Text = "Choose Photo";
                Btn_Send.Text = "Send";
                DialogTitle = "Drug Free Landaria";
                Message = "Please write the details before sending.";
                Btnok = "OK";
            }
            else
            {
                Title = "सूचना दें";
                Txt_Details.Placeholder = "संदिग्ध / घटना का विवरण";
                Btn_Camera.Text = "फोटो खींचें";
                Btn_Gallery.Text = "फोटो चुनें";
                Btn_Send.Text = "भेजें";
                DialogTitle = "नशा मुक्त प्रदेश";
                Message = "कृपया भेजने से पहले विवरण लिखें।";
                Btnok = "ठीक है";
            }
        }

        async void TakePhoto(object sender, EventArgs e)
        {
            ShowPhoto(await MediaPicker.CapturePhotoAsync());
        }

        async void ChoosePhoto(object sender, EventArgs e)
        {
            ShowPhoto(await MediaPicker.PickPhotoAsync());
        }

        // A cancelled pick returns null and keeps the photo chosen before.
        void ShowPhoto(FileResult result)
        {
            if (result == null)
                return;
            photo = result;
            Img_Photo.Source = ImageSource.FromFile(photo.FullPath);
        }

        async void Send(object sender, EventArgs e)
        {
            // Whitespace-only details count as empty: the alert shows and no mail is composed.
            if (string.IsNullOrWhiteSpace(Txt_Details.Text))
            {
                await DisplayAlert(DialogTitle, Message, Btnok);
                return;
            }
            var message = new EmailMessage(Lbl_Category.Text, Txt_Details.Text, "bureau@police.example");
            if (photo != null)
                message.Attachments.Add(new EmailAttachment(photo));
            await Email.ComposeAsync(message);
            await Navigation.PopAsync();
        }
    }
}
