/*
 * Starts the app once for every class in the "App" collection. It makes a fresh data folder,
 * starts a DeviceProxyServer on a free loopback port and points the app at it through environment
 * variables. It then seeds the three stores and, as the last step, calls Launcher.Start, so
 * everything the app may read is in place first. The static helpers drive the UI through
 * Launcher.Invoke and wait by polling with Until. They read launcher output from a Mark, so each
 * check only looks at lines printed after it.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using AlviNor.Models;
using AlviNor.Services;
using Android;
using DeviceProxy;
using Xamarin.Forms;
using Xunit;

namespace AlviNor.Tests
{
    /// <summary>
    /// One start of the app for all page tests: a fresh data folder with stored devices, the device-proxy
    /// stand-in on 127.0.0.1, then the stand-in launcher creating MainApplication and MainActivity.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public DeviceProxyServer Proxy { get; }

        public AppFixture()
        {
            // On Linux, .NET derives the local application data folder from XDG_DATA_HOME, so
            // files placed there start empty on each run.
            var data = Directory.CreateTempSubdirectory("alvinor").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            // Port 0 lets the OS pick a free port, and the listener is stopped at once so the
            // proxy can bind it. The proxy also uses the next 13 ports: one for the access point
            // and one per device.
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // SU01 is the first device in setup mode, so it owns the access point. SW02 and TA02
            // start with an output and an input at 1. SW01, TA01 and TM01 are left unstored for
            // AddDeviceTests, and SWX9 and TMX9 are stored but not served.
            Proxy = new DeviceProxyServer("--port", port.ToString(), "--wifis", "Casa,Ufficio & Co+1",
                "SU01=sw1218:setup", "SW01=sw1418", "SW02=sw1418:out0=1", "SW03=sw1418", "SW04=sw1418",
                "TA01=ta1018", "TA02=ta1018:in0=1", "TA03=ta1018", "TA04=ta1018", "TM01=tm1018", "TM02=tm1018", "TM03=tm1018");
            Proxy.Start();
            Environment.SetEnvironmentVariable("DEVICE_PROXY_URI", Proxy.ProxyUri);
            Environment.SetEnvironmentVariable("DEVICE_AP_ADDRESS", Proxy.AccessPointAddress);
            // BrimeRiaSU01 matches the network name the proxy's access point gives SU01.
            Environment.SetEnvironmentVariable("WIFI_NETWORKS", "Casa,BrimeRiaSU01");

            // Each add is waited on so the stores are filled before the app launches.
            var switches = new MockDataSWStore();
            foreach (var id in new[] { "SW02", "SW03", "SW04", "SWX9" })
                switches.AddItemAsync(new ItemSW { Id = id, Description = id, SwType = "4" }).Wait();
            var alarms = new MockDataTAStore();
            foreach (var id in new[] { "TA02", "TA03", "TA04" })
            {
                var alarm = new ItemTA { Id = id, Description = id };
                // reset puts every channel back to ok before storing, which is the baseline the
                // TA02 alarm test measures from.
                alarm.reset();
                alarms.AddItemAsync(alarm).Wait();
            }
            var shutters = new MockDataTMStore();
            foreach (var id in new[] { "TM02", "TM03", "TMX9" })
                shutters.AddItemAsync(new ItemTM { Id = id, Description = id }).Wait();

            Launcher.Start(typeof(AlviNor.Droid.MainActivity).Assembly);
        }

        public void Dispose() => Proxy.Dispose();

        public static T Ui<T>(Func<T> func) => Launcher.Invoke(func);

        public static void Ui(Action action) => Launcher.Invoke(action);

        /// <summary>
        /// The condition is checked first, so one that already holds returns at once even with a
        /// short limit. Otherwise it is retried every 100 ms until the deadline fails the test. It
        /// runs on the test thread unless it wraps itself in Ui.
        /// </summary>
        public static void Until(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Thread.Sleep(100);
            }
        }

        public static Shell Shell => (Shell)Application.Current.MainPage;

        public static Page Screen => AndroidScreen.CurrentPage;

        public static string TabTitle => Ui(() => Shell.CurrentItem.CurrentItem.Title);

        /// <summary>Closes what is open and shows the tab, as the back key and the tab bar would.</summary>
        public static T ShowTab<T>(int tab) where T : Page
        {
            // Modal pages and pushed pages of the current section are popped before switching, so
            // a detail page left open by another test cannot stay on screen. The target tab is
            // then popped to its root as well.
            Ui(() =>
            {
                var section = Shell.CurrentItem.CurrentItem;
                while (section.Navigation.ModalStack.Count > 0) section.Navigation.PopModalAsync();
                section.Navigation.PopToRootAsync();
                Shell.CurrentItem.CurrentItem = Shell.CurrentItem.Items[tab];
                Shell.CurrentItem.CurrentItem.Navigation.PopToRootAsync();
            });
            Until(() => AndroidScreen.CurrentPage is T);
            return (T)Screen;
        }

        /// <summary>
        /// Mark is the count of lines printed so far, and Printed skips exactly that many.
        /// </summary>
        public static int Mark => Launcher.Output.Length;

        public static bool Printed(int mark, string text) => Launcher.Output.Skip(mark).Any(l => l.Contains(text));

        /// <summary>
        /// ElementAt throws when there are fewer matches than index + 1, so a missing control fails
        /// the test at once.
        /// </summary>
        public static T Find<T>(Element root, int index = 0) => root.Descendants().OfType<T>().ElementAt(index);

        public static void Tap(Element button) => Ui(() => ((IButtonController)button).SendClicked());

        public static void TapToolbar(Page page) => Ui(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());

        /// <summary>A touch on the page on screen, as typed on the start command's console.</summary>
        public static void Touch(string line) => Ui(() => AndroidScreen.Touch(line));

        /// <summary>Taps AGGIUNGI on a list page and returns the NewItemPage it opens.</summary>
        public static Page OpenNewItem(Page list)
        {
            TapToolbar(list);
            Until(() => AndroidScreen.CurrentPage is AlviNor.Views.NewItemPage);
            return Screen;
        }

        /// <summary>Types a code into NewItemPage and taps CONNETTI.</summary>
        public static void Enter(Page page, string code)
        {
            Ui(() => page.FindByName<Entry>("myTextCodice").Text = code);
            Tap(page.FindByName<Button>("myIndicator"));
        }

        public static T Stored<T>(string id) where T : ItemsBase
        {
            // Each call blocks on the store's task. Any type other than ItemSW or ItemTA is looked
            // up in the TM store, and a wrong type or an unknown ID gives null.
            if (typeof(T) == typeof(ItemSW)) return DependencyService.Get<MockDataSWStore>().GetItemAsync(id).Result as T;
            if (typeof(T) == typeof(ItemTA)) return DependencyService.Get<MockDataTAStore>().GetItemAsync(id).Result as T;
            return DependencyService.Get<MockDataTMStore>().GetItemAsync(id).Result as T;
        }

        /// <summary>
        /// The list's items are read on the UI thread, and the result is null when the ID is not
        /// listed.
        /// </summary>
        public static T Listed<T>(Page list, string id) where T : ItemsBase => Ui(() =>
            ((IEnumerable)list.FindByName<CollectionView>("ItemsCollectionView").ItemsSource).Cast<T>().FirstOrDefault(i => i.Id == id));
    }

    /// <summary>
    /// xUnit creates one AppFixture for all classes marked [Collection("App")], disposes it after
    /// the last one, and does not run those classes in parallel with each other.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
