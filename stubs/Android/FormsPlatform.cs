// Stand-in for Xamarin.Forms' Android platform (Forms.Init, FormsAppCompatActivity): platform services on the
// launcher's UI thread, and a renderer's part: the page on screen is created, enabled and sent Appearing;
// each row of a list is printed as it shows, alerts and opened addresses are printed, an alert is answered by the
// setting ALERT_ANSWER (accept by default), and a touch typed on the console reaches the page on screen ("show"
// prints that page; "push" and "notification" play the push service's part).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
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
            // Here an alert is answered at once from ALERT_ANSWER, not by a dialog that waits for
            // the user. Cancel is chosen only when that setting is "cancel" and the alert has a
            // Cancel button, or when the alert has no Accept button at all.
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

        /// <summary>
        /// Fixed screen sizes and scaling factor here, where the Android platform reads them from
        /// the device's display.
        /// </summary>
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

            /// <summary>
            /// Always Light here, where Xamarin.Forms on Android follows the device's dark or light
            /// UI mode.
            /// </summary>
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

            /// <summary>
            /// Throws here, where Xamarin.Forms on Android returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// Only prints the address here, where Xamarin.Forms on Android starts an activity to
            /// open it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Android.Launcher.Print("Open URI: " + uri);

            public void QuitApplication() => Android.Launcher.Print("Quit");

            /// <summary>
            /// Always reports zero size here, where the Android platform measures the view's native
            /// renderer within the given constraints.
            /// </summary>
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
            foreach (var list in page.Descendants().OfType<CollectionView>())
            {
                PrintRows(list, list.ItemsSource);
                if (list.ItemsSource is INotifyCollectionChanged items && listening.Add(items))
                    items.CollectionChanged += (s, e) => { if (CurrentPage == page) PrintRows(list, e.NewItems); };
            }
        }

        static readonly HashSet<INotifyCollectionChanged> listening = new HashSet<INotifyCollectionChanged>();

        /// <summary>Prints each row as its template shows it: the visible texts and images.</summary>
        static void PrintRows(CollectionView list, IEnumerable items)
        {
            foreach (var item in items ?? new object[0])
            {
                var row = Row(list, item);
                var shown = row.Descendants().Where(e => e is VisualElement v && Visible(v, row)).Select(Text);
                Android.Launcher.Print("  row: " + string.Join(" | ", shown.Where(t => !string.IsNullOrEmpty(t))));
            }
        }

        /// <summary>Prints the page on screen as it shows, in page order: its visible texts, fields and list rows.</summary>
        static void Show(Page page)
        {
            foreach (var element in InPageOrder(page).Where(e => e is VisualElement v && Visible(v, page)))
            {
                if (element is CollectionView list) PrintRows(list, list.ItemsSource);
                else if (Text(element) is string text && text != "") Android.Launcher.Print("  " + text);
            }
        }

        static IEnumerable<Element> InPageOrder(Element element) => new[] { element }.Concat(!(element is CollectionView list)
            ? ((IElementController)element).LogicalChildren.SelectMany(InPageOrder)
            : list.EmptyView is Element empty && !((IEnumerable)list.ItemsSource ?? new object[0]).Cast<object>().Any() ? InPageOrder(empty) : new Element[0]);

        /// <summary>What a view shows as text: a label's text, an image button's icon, a field's content.</summary>
        static string Text(Element element)
        {
            switch (element)
            {
                case Label label: return label.FormattedText?.ToString() ?? label.Text;
                case ImageButton button: return (button.Source as FileImageSource)?.File;
                case Button button: return "[" + button.Text + "]";
                case Entry entry: return "entry: " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text);
                case Switch toggle: return "switch: " + (toggle.IsToggled ? "on" : "off");
                case Picker picker: return picker.Title + ": " + string.Join(", ", picker.Items) + " (selected: " + picker.SelectedItem + ")";
                default: return null;
            }
        }

        /// <summary>
        /// Builds a new view from the template on every call, so a touch acts on a freshly created
        /// row, not one that was printed. A real CollectionView keeps and recycles the rows it has
        /// rendered.
        /// </summary>
        static View Row(CollectionView list, object item)
        {
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = item;
            row.Parent = list;
            return row;
        }

        static bool Visible(VisualElement element, Element row) =>
            element.IsVisible && (element == row || !(element.Parent is VisualElement parent) || Visible(parent, row));

        /// <summary>
        /// A touch on the page on screen: "tab TITLE", "tap TEXT" (a button or toolbar item), "tap ID N" (the
        /// Nth image button of a row), "open ID" (a row), "type N TEXT" (the Nth entry), "pick TEXT", "switch N
        /// on|off", "back"; "show" prints the page; "push TOPIC k=v;..." and "notification TOPIC k=v;..." are the
        /// push service's part: a data message to a topic, and the user opening a notification of that topic.
        /// </summary>
        public static void Touch(string line)
        {
            var words = line.Trim().Split(' ');
            var rest = line.Trim().Substring(words[0].Length).Trim();
            var page = CurrentPage;
            var views = page.Descendants().OfType<View>().ToList();
            var list = views.OfType<CollectionView>().FirstOrDefault();
            var item = list == null ? null : ((IEnumerable)list.ItemsSource).Cast<object>()
                .FirstOrDefault(i => (i.GetType().GetProperty("Id")?.GetValue(i) as string) == words.ElementAtOrDefault(1));
            switch (words[0])
            {
                case "tab":
                    var shell = (Shell)Application.Current.MainPage;
                    shell.CurrentItem.CurrentItem = shell.CurrentItem.Items.First(t => t.Title == rest);
                    break;
                case "tap" when item != null:
                    ((IButtonController)Row(list, item).Descendants().OfType<ImageButton>().ElementAt(int.Parse(words[2]))).SendClicked();
                    break;
                case "tap":
                    var button = views.OfType<Button>().FirstOrDefault(b => b.Text == rest);
                    if (button != null) ((IButtonController)button).SendClicked();
                    else ((IMenuItemController)page.ToolbarItems.First(t => t.Text == rest)).Activate();
                    break;
                case "open":
                    var row = Row(list, item);
                    row.Descendants().Append(row).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().First().SendTapped(row);
                    break;
                case "type":
                    views.OfType<Entry>().ElementAt(int.Parse(words[1])).Text = rest.Substring(words[1].Length).Trim();
                    break;
                case "pick":
                    var picker = views.OfType<Picker>().First();
                    picker.SelectedIndex = picker.Items.IndexOf(rest);
                    break;
                case "switch":
                    views.OfType<Switch>().ElementAt(int.Parse(words[1])).IsToggled = words[2] == "on";
                    break;
                case "back":
                    if (page.Navigation.ModalStack.Count > 0) page.Navigation.PopModalAsync();
                    else page.Navigation.PopAsync();
                    break;
                case "show":
                    Show(page);
                    break;
                case "push":
                case "notification":
                    var data = rest.Substring(words[1].Length).Split(';').Where(p => p.Trim() != "")
                        .Select(p => p.Trim().Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => (object)p.ElementAtOrDefault(1));
                    var client = Plugin.FirebasePushNotification.CrossFirebasePushNotification.Client;
                    if (!(words[0] == "push" ? client.Deliver(words[1], data) : client.Open(words[1], data)))
                        Android.Launcher.Print("Push: topic \"" + words[1] + "\" not subscribed, nothing delivered");
                    break;
                default:
                    Android.Launcher.Print("Unknown touch: " + line);
                    break;
            }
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
        /// <summary>
        /// Here loading only prints the app's type and sends Start. No native renderers or content
        /// view are built, unlike the real activity; the page on screen is shown later by
        /// AndroidScreen when the UI thread goes idle.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            global::Android.Launcher.Print("Application loaded: " + application.GetType().FullName);
            application.SendStart();
        }
    }
}
