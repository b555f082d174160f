// Stand-in for the Android API members the Android head calls: Application, Activity, Context, Intent,
// Bundle, Build.VERSION, Settings.Secure, Toast and ResourceIdManager.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ICollection<string> KeySet() => values.Keys;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => values[key] = value;
    }

    public enum BuildVersionCodes { P = 28, Q = 29, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The SDK level: the setting ANDROID_SDK_INT, 29 (Android 10) when unset.</summary>
            public static BuildVersionCodes SdkInt =>
                (BuildVersionCodes)int.Parse(Environment.GetEnvironmentVariable("ANDROID_SDK_INT") ?? "29");
        }
    }
}

namespace Android.Content
{
    public class ContentResolver { }

    public class Intent
    {
        public OS.Bundle Extras { get; set; }
    }

    public class Context
    {
        public const string WifiService = "wifi";
        public const string ConnectivityService = "connectivity";

        static readonly ContentResolver resolver = new ContentResolver();

        public ContentResolver ContentResolver => resolver;

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case WifiService: return Net.Radio.WifiManager;
                case ConnectivityService: return Net.Radio.ConnectivityManager;
                default: return null;
            }
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Content.Context
    {
        public static Content.Context Context { get; private set; }

        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer)
        {
            Context = this;
        }

        public virtual void OnCreate() { }
    }

    public class Activity : Content.Context
    {
        public Content.Intent Intent { get; set; }

        protected virtual void OnCreate(OS.Bundle savedInstanceState) { }

        internal void Create(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Here this is a new random 16-hex-digit value on each process start, unlike Android,
            /// where ANDROID_ID stays the same across app restarts.
            /// </summary>
            static readonly string androidId = Guid.NewGuid().ToString("N").Substring(0, 16);

            public static string GetString(Content.ContentResolver resolver, string name) =>
                name == AndroidId ? androidId : null;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        /// <summary>
        /// The context and duration are ignored here: Show prints the text to the console, unlike
        /// Android, which displays a toast on screen for the chosen length.
        /// </summary>
        public static Toast MakeText(Content.Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Launcher.Print("Toast: " + text);
    }
}
