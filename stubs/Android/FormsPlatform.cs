// Stand-in for Xamarin.Forms' Android platform (Forms.Init, FormsAppCompatActivity): platform services on the
// launcher's UI thread, and a renderer's part: the page on screen is created, enabled and sent Appearing;
// alerts and opened addresses are printed, and an alert is answered by the setting ALERT_ANSWER (accept by default).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            DependencyService.Register<SystemResourcesProvider>();
            // The head's [assembly: Dependency] classes are registered here, before the app registers its own.
            DependencyService.Get<ISystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Device.PlatformServices, Page.AlertSignalName, (page, alert) =>
            {
                var accept = alert.Accept != null && (Environment.GetEnvironmentVariable("ALERT_ANSWER") != "cancel" || alert.Cancel == null);
                Android.Launcher.Print("Alert \"" + alert.Title + "\": " + alert.Message + " -> " + (accept ? alert.Accept : alert.Cancel));
                alert.SetResult(accept);
            });
            Android.Launcher.Idle += AndroidScreen.ShowCurrentPage;
            IsInitialized = true;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class AndroidTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() =>
                timer = new Timer(_ => Android.Launcher.Post(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !Android.Launcher.OnUiThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Android.Launcher.Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Android.Launcher.Post(() =>
                {
                    if (!callback()) timer.Dispose();
                }), null, interval, interval);
            }

            public Ticker CreateTicker() => new AndroidTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Header: return 96;
                    case NamedSize.Caption: return 12;
                    default: return 16;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                http.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => Android.Launcher.Print("Open URI: " + uri);

            public void QuitApplication() => Android.Launcher.Print("Quit");

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(0, 0));
        }
    }

    /// <summary>What the renderer does for the page on screen: creates it, enables it and sends it Appearing.</summary>
    public static class AndroidScreen
    {
        public static Page CurrentPage { get; private set; }

        internal static void ShowCurrentPage()
        {
            var root = Application.Current?.MainPage;
            if (root == null) return;
            var modals = root.Navigation.ModalStack;
            var page = OnScreen(modals.Count > 0 ? modals[modals.Count - 1] : root);
            if (page == CurrentPage) return;
            CurrentPage?.SendDisappearing();
            CurrentPage = page;
            var tab = root is Shell shell ? "Shell tab " + shell.CurrentItem?.CurrentItem?.Title + ": " : "";
            Android.Launcher.Print("Page appearing: " + tab + page.GetType().Name + (page.Title != null ? " \"" + page.Title + "\"" : ""));
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }

        static Page OnScreen(Page page)
        {
            if (page is NavigationPage navigationPage) return OnScreen(navigationPage.CurrentPage);
            if (!(page is Shell shell)) return page;
            var section = shell.CurrentItem?.CurrentItem;
            if (section == null) return shell;
            var stack = section.Stack;
            if (stack.Count > 1) return stack[stack.Count - 1];
            return ((IShellContentController)section.CurrentItem).GetOrCreateContent();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            global::Android.Launcher.Print("Application loaded: " + application.GetType().FullName);
            application.SendStart();
        }
    }
}
