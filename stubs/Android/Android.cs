// Stand-in for Mono.Android (no Android workload here): the Android types the app's head uses.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity
    {
        // What the activity asked of the system; the system (the host) reads it after each call.
        public List<Type> StartedActivities { get; } = new List<Type>();
        public bool IsFinishing { get; private set; }
        public (int Enter, int Exit) PendingTransition { get; private set; }

        // The system creates the activity through this (Android's performCreate).
        public void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

        public void StartActivity(Type type) => StartedActivities.Add(type);

        // Intents for other apps (dialler, browser, mail, camera, gallery), oldest first, until the system
        // (the host) carries them out. One started for a result waits for the other app's reply intent, or
        // null when the user cancels (Android's onActivityResult).
        public List<Android.Content.Intent> Intents { get; } = new List<Android.Content.Intent>();

        public void StartActivity(Android.Content.Intent intent) => Intents.Add(intent);

        public Task<Android.Content.Intent> StartActivityForResult(Android.Content.Intent intent)
        {
            intent.Reply = new TaskCompletionSource<Android.Content.Intent>();
            Intents.Add(intent);
            return intent.Reply.Task;
        }

        public void Finish() => IsFinishing = true;

        public void OverridePendingTransition(int enterAnim, int exitAnim) => PendingTransition = (enterAnim, exitAnim);

        public virtual void OnBackPressed() => Finish();
    }
}

namespace Android.Content
{
    // A request to another app: what to do, the URI it acts on, and its extras.
    public sealed class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        public Intent(string action, string data = null)
        {
            Action = action;
            Data = data;
        }

        public string Action { get; }
        public string Data { get; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();
        public TaskCompletionSource<Intent> Reply { get; internal set; }

        public Intent PutExtra(string name, object value)
        {
            Extras[name] = value;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}

namespace Android.OS
{
    public sealed class Bundle
    {
    }

    // The main thread's message queue (its Looper and Handler): work posted to the main thread waits
    // here until the system's loop (the host) runs it.
    public sealed class Looper : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> messages = new Queue<(SendOrPostCallback, object)>();

        public static Looper MainLooper { get; private set; }
        public Thread Thread { get; private set; }

        public static void PrepareMainLooper()
        {
            MainLooper ??= new Looper();
            MainLooper.Thread = Thread.CurrentThread;
            SetSynchronizationContext(MainLooper);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (messages) messages.Enqueue((d, state));
        }

        // Runs the next message; false when none waits.
        public bool RunNext()
        {
            (SendOrPostCallback d, object state) message;
            lock (messages)
            {
                if (messages.Count == 0) return false;
                message = messages.Dequeue();
            }
            message.d(message.state);
            return true;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // The ids are the designer's constants already; there is nothing to update.
        public static void UpdateIdValues() { }
    }
}

// Namespaces the head's usings name; nothing in them is used.
namespace Android.Views { static class Namespace { } }
namespace Android.Widget { static class Namespace { } }
