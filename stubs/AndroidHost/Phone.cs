// The app's start: Android's part on the device stand-in. Launches the MainLauncher activity, follows the
// activities it starts, shows the current page as text and takes typed taps; the console program and the
// tests both drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public class Phone
    {
        public FormsAppCompatActivity Activity { get; private set; }
        public bool Closed { get; private set; }

        // Starts the head's launcher activity, and each activity it starts, as Android does.
        public string Launch()
        {
            Looper.PrepareMainLooper();
            var head = Assembly.Load("Narcotics.Droid");
            var output = new StringBuilder();
            Run(output, () => Start(head.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));
            CarryOut(output);
            return output.Append(Screen()).ToString();
        }

        void Start(Type type)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            // Any activities this one started are created at once, depth first, whereas Android
            // starts them only after the current call returns.
            activity.PerformCreate(null);
            if (activity is FormsAppCompatActivity forms && !activity.IsFinishing)
                Activity = forms;
            foreach (var next in activity.StartedActivities)
                Start(next);
        }

        // One typed line: a command, or the answer to the open alert or action sheet.
        public string Do(string line)
        {
            var output = new StringBuilder();
            line = line.Trim();
            var words = line.Split(' ', 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            if (PhotoRequest() is Intent request)
            {
                if (line != "" && !File.Exists(line))
                    return output.AppendLine($"no file: {line}").Append(Screen()).ToString();
                Activity.Intents.Remove(request);
                // An empty line replies null, as Android gives no data when the user cancels the
                // camera or gallery.
                Run(output, () => request.Reply.SetResult(line == "" ? null : new Intent(null, Path.GetFullPath(line))));
            }
            else if (Activity?.Dialogs.Count > 0)
            {
                if (!Answer(Activity.Dialogs[0], line))
                    return output.Append("answer one of: ").AppendLine(string.Join(" | ", Buttons(Activity.Dialogs[0]))).ToString();
                Activity.Dialogs.RemoveAt(0);
            }
            else if (words[0] == "quit")
            {
                Closed = true;
                return "";
            }
            else if (words[0] == "back")
                Run(output, Activity.OnBackPressed);
            else if (words[0] == "tap")
                Run(output, () => Tap(rest, output));
            else if (words[0] == "tab")
                Tab(rest, output);
            else if (words[0] == "type")
                Type(rest.Split(' ', 2), output);
            else
                output.AppendLine("commands: tap <text> | tab <title> | type <field> <text> | back | quit");
            Run(output, () => { });
            CarryOut(output);
            Closed = Activity.IsFinishing;
            return output.Append(Screen()).ToString();
        }

        // The camera or gallery waiting for the user's photo.
        Intent PhotoRequest() => Activity?.Intents.FirstOrDefault(i => i.Reply != null);

        // What the phone does with the intents the app started for other apps: dial, browse or mail.
        void CarryOut(StringBuilder output)
        {
            // Intents without a reply are only printed and dropped here; on Android another app
            // would open them.
            foreach (var intent in Activity.Intents.Where(i => i.Reply == null).ToList())
            {
                Activity.Intents.Remove(intent);
                if (intent.Action != Intent.ActionSend)
                    output.AppendLine($"(phone) opens {intent.Data}");
                else
                    output.AppendLine($"(phone) mail to {string.Join(", ", (string[])intent.Extras[Intent.ExtraEmail])}, subject '{intent.Extras[Intent.ExtraSubject]}': {intent.Extras[Intent.ExtraText]}"
                        + (intent.Extras.TryGetValue(Intent.ExtraStream, out var files) ? "; attached: " + string.Join(", ", ((string[])files).Select(Path.GetFileName)) : ""));
            }
        }

        // Runs the action, then the main thread's waiting messages; a throw is reported, not fatal.
        static void Run(StringBuilder output, Action action)
        {
            for (var more = true; more;)
            {
                try
                {
                    action();
                    more = Looper.MainLooper.RunNext();
                    action = () => { };
                }
                catch (Exception e)
                {
                    output.AppendLine($"! {e.GetType().Name}: {e.Message}");
                    action = () => { };
                }
            }
        }

        // The page on screen: the top of the navigation stack.
        public Page Page()
        {
            var page = Activity.Application.MainPage;
            return page is NavigationPage nav ? nav.CurrentPage : page;
        }

        // What the page shows: within tabs, the chosen tab.
        static IEnumerable<Element> Content(Page page) => Visible(page is TabbedPage tabs ? tabs.CurrentPage : page);

        public string Screen()
        {
            if (Closed || Activity.IsFinishing)
                return "(app closed)\n";
            var page = Page();
            var output = new StringBuilder();
            var title = Visible(NavigationPage.GetTitleView(page)).OfType<Label>().Select(Text).FirstOrDefault();
            output.AppendLine($"== {page.Title ?? title} ==");
            if (page.ToolbarItems.Count > 0)
                output.AppendLine("toolbar: " + string.Join(" ", page.ToolbarItems.Select(Text)));
            if (page is TabbedPage tabs)
                output.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? $"*{p.Title}*" : p.Title)));
            foreach (var e in Content(page))
            {
                if (e is Label label && !string.IsNullOrEmpty(label.Text))
                    output.AppendLine(Tappable(label) == null ? $"  {Text(label)}" : $"  [{Text(label)}]");
                else if (e is Button button)
                    output.AppendLine($"  [{Text(button)}]");
                else if (e is InputView input)
                    output.AppendLine($"  ({input.Placeholder}) {input.Text}");
                else if (e is Image image && image.Source is FileImageSource file)
                    output.AppendLine($"  image: {file.File}");
                else if (e is WebView web && web.Source is HtmlWebViewSource html)
                    output.AppendLine($"  web page at {html.BaseUrl}: {Shorten(Regex.Replace(html.Html, "(?s)<style.*?</style>|<[^>]*>|&nbsp;", " "))}");
            }
            if (Activity.Dialogs.FirstOrDefault() is object dialog)
            {
                output.AppendLine(dialog is AlertArguments alert ? $"-- {alert.Title} --\n{alert.Message}" : $"-- {((ActionSheetArguments)dialog).Title} --");
                output.AppendLine("answer: " + string.Join(" | ", Buttons(dialog)));
            }
            if (PhotoRequest() != null)
                output.AppendLine("(phone) photo file, empty to cancel:");
            return output.ToString();
        }

        void Tap(string text, StringBuilder output)
        {
            var page = Page();
            var target = page.ToolbarItems.FirstOrDefault(t => Text(t) == text) ?? Find(Content(page), text);
            if (target is ToolbarItem item)
                ((IMenuItemController)item).Activate();
            else if (target is Button button)
                ((IButtonController)button).SendClicked();
            else if (target is View view && Tappable(view) is View tappable)
                tappable.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tappable);
            else
                output.AppendLine($"nothing to tap: {text}");
        }

        void Tab(string title, StringBuilder output)
        {
            if (Page() is TabbedPage tabs && tabs.Children.FirstOrDefault(p => p.Title == title) is Page tab)
                tabs.CurrentPage = tab;
            else
                output.AppendLine($"no tab: {title}");
        }

        // The field is named by the start of its placeholder.
        void Type(string[] field, StringBuilder output)
        {
            var input = Content(Page()).OfType<InputView>().FirstOrDefault(i => (i.Placeholder ?? "").StartsWith(field[0], StringComparison.OrdinalIgnoreCase));
            if (input != null)
                input.Text = field.Length > 1 ? field[1] : "";
            else
                output.AppendLine($"no field: {field[0]}");
        }

        static Element Find(IEnumerable<Element> elements, string text)
        {
            var candidates = elements.Where(e => e is Button || e is Label).ToList();
            return candidates.FirstOrDefault(e => Text(e) == text)
                ?? candidates.FirstOrDefault(e => text != "" && Text(e).Contains(text, StringComparison.OrdinalIgnoreCase));
        }

        static View Tappable(Element e)
        {
            for (; e is View view; e = e.Parent)
                if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return view;
            return null;
        }

        static IEnumerable<Element> Visible(Element element)
        {
            if (element == null || element is VisualElement { IsVisible: false })
                yield break;
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var e in Visible(child))
                    yield return e;
        }

        static string Text(Element e) => e switch
        {
            Label l => Flat(l.Text),
            Button b => Flat(b.Text),
            ToolbarItem t => t.Text ?? (t.IconImageSource as FileImageSource)?.File,
            _ => "",
        };

        static string Flat(string text) => Regex.Replace(text ?? "", @"\s+", " ").Trim();

        static string Shorten(string text) => (text = Flat(text)).Length > 300 ? text.Substring(0, 300) + "..." : text;

        static IEnumerable<string> Buttons(object dialog) => (dialog is ActionSheetArguments sheet
            ? sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel)
            : new[] { ((AlertArguments)dialog).Accept, ((AlertArguments)dialog).Cancel }).Where(b => b != null);

        // The button typed, or the one containing the typed text; false when none matches.
        static bool Answer(object dialog, string typed)
        {
            var buttons = Buttons(dialog).ToList();
            var button = buttons.FirstOrDefault(b => b == typed) ?? buttons.FirstOrDefault(b => typed != "" && b.Contains(typed, StringComparison.OrdinalIgnoreCase));
            if (button == null)
                return false;
            if (dialog is AlertArguments alert)
                alert.SetResult(button == alert.Accept);
            else
                ((ActionSheetArguments)dialog).SetResult(button);
            return true;
        }
    }
}
