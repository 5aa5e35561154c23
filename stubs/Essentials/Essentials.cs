// Stand-in for Xamarin.Essentials' Android platform part (the package's monoandroid build, which needs the Android
// workload): the members the app and its head call. Each does the device's part as Android would, through intents
// that the current activity starts on the device stand-in.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static Activity Activity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => Activity = activity;
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Platform.Activity.StartActivity(new Intent(Intent.ActionView, uri));
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var intent = new Intent(Intent.ActionSend)
                .PutExtra(Intent.ExtraEmail, message.To.ToArray())
                .PutExtra(Intent.ExtraSubject, message.Subject)
                .PutExtra(Intent.ExtraText, message.Body);
            if (message.Attachments.Count > 0)
                intent.PutExtra(Intent.ExtraStream, message.Attachments.ConvertAll(a => a.FullPath).ToArray());
            Platform.Activity.StartActivity(intent);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public EmailMessage(string subject, string body, params string[] to)
        {
            Subject = subject;
            Body = body;
            To = new List<string>(to);
        }

        public string Subject { get; }
        public string Body { get; }
        public List<string> To { get; }
        public List<EmailAttachment> Attachments { get; } = new List<EmailAttachment>();
    }

    public abstract class FileBase
    {
        internal FileBase(string fullPath) => FullPath = fullPath;

        public FileBase(FileBase file) : this(file.FullPath) { }

        public string FullPath { get; }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class EmailAttachment : FileBase
    {
        public EmailAttachment(FileBase file) : base(file) { }
    }

    public class MediaPickerOptions
    {
    }

    // The camera or the gallery answers with a photo file; null when the user cancels.
    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Photo(Intent.ActionImageCapture);

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Photo(Intent.ActionPick);

        static async Task<FileResult> Photo(string action)
        {
            var reply = await Platform.Activity.StartActivityForResult(new Intent(action));
            return reply == null ? null : new FileResult(reply.Data);
        }
    }
}
