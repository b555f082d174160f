/*
 * Adds devices through NewItemPage as a user would, against the DeviceProxyServer that AppFixture
 * started. An empty code should give a toast. A lowercase code for a device the proxy serves
 * online should open its detail page, titled in uppercase, and store the item. A code the proxy
 * does not know should give an alert. SU01, which starts in setup mode, should go through
 * WifiItemPage: its access point lists the networks, and the chosen network and password are sent
 * back before the detail page opens.
 */
using System.Linq;
using AlviNor.Models;
using AlviNor.Views;
using Xamarin.Forms;
using Xunit;
using static AlviNor.Tests.AppFixture;

namespace AlviNor.Tests
{
    [Collection("App")]
    public class AddDeviceTests
    {
        readonly AppFixture app;

        public AddDeviceTests(AppFixture app) { this.app = app; }

        [Fact]
        public void OnlineDevicesLandInTheirListsAndOpenTheirDetail()
        {
            var page = OpenNewItem(ShowTab<ItemsSWPage>(0));
            var mark = Mark;
            Enter(page, "");
            Until(() => Printed(mark, "Toast: Inserire il codice dispositivo."));
            Enter(page, "sw01");
            Until(() => AndroidScreen.CurrentPage is ItemSWDetailPage detail && detail.Title == "SW01");
            // SwType "4" is the value expected for the firmware sw1418 that AppFixture gives SW01,
            // and SU01 (sw1218) expects "2" further down.
            Until(() => Stored<ItemSW>("SW01")?.SwType == "4");

            Enter(OpenNewItem(ShowTab<ItemsTAPage>(1)), "ta01");
            Until(() => AndroidScreen.CurrentPage is ItemTADetailPage detail && detail.Title == "TA01");
            Until(() => Stored<ItemTA>("TA01") != null);

            Enter(OpenNewItem(ShowTab<ItemsTMPage>(2)), "tm01");
            Until(() => AndroidScreen.CurrentPage is ItemTMDetailPage detail && detail.Title == "TM01");
            Until(() => Stored<ItemTM>("TM01") != null);
        }

        [Fact]
        public void DeviceInSetupModeGetsTheNetworkThroughItsAccessPoint()
        {
            var page = OpenNewItem(ShowTab<ItemsSWPage>(0));
            var mark = Mark;
            Enter(page, "su02");
            // SU02 is not among the proxy's devices, so its proxy action answers ?ERR. The wait is
            // held to 20 seconds.
            Until(() => Printed(mark, "Alert \"Errore\": Dispositivo non rilevato."), 20);

            Enter(page, "su01");
            Until(() => AndroidScreen.CurrentPage is WifiItemPage wifiPage && wifiPage.Wifis != null, 20);
            var wifi = (WifiItemPage)Screen;
            Assert.True(Printed(mark, "Wi-Fi: connected to BrimeRiaSU01"));
            // The access point lists Casa, Ufficio & Co+1 and BrimeRiaSU01, and the page is
            // expected to leave out the device's own network.
            Assert.Equal(new[] { "Casa", "Ufficio & Co+1" }, wifi.Wifis.Select(w => w.Name));
            Ui(() =>
            {
                Find<Picker>(wifi).SelectedIndex = 1;
                Find<Entry>(wifi).Text = "se greta#1";
            });
            // The proxy accepts /setwifi only if the decoded ssid is one of its networks, so the
            // next two asserts pass only if "Ufficio & Co+1" and "se greta#1" arrive intact, with
            // the space, &, + and # preserved.
            Tap(Find<Button>(wifi));
            Until(() => AndroidScreen.CurrentPage is ItemSWDetailPage detail && detail.Title == "SU01", 40);
            Assert.False(app.Proxy["SU01"].Setup);
            Assert.Equal("se greta#1", app.Proxy["SU01"].State["pass"]);
            // Casa is in WIFI_NETWORKS, so the app is expected to move from BrimeRiaSU01 back to
            // it.
            Assert.True(Printed(mark, "Wi-Fi: connected to Casa"));
            Until(() => Stored<ItemSW>("SU01")?.SwType == "2");
        }
    }
}
