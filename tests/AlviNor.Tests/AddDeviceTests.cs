using System;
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
            GC.Collect();
            GC.WaitForPendingFinalizers();
            var page = OpenNewItem(ShowTab<ItemsSWPage>(0));
            var mark = Mark;
            Enter(page, "su02");
            Until(() => Printed(mark, "Alert \"Errore\": Dispositivo non rilevato."), 20);

            Enter(page, "su01");
            Until(() => AndroidScreen.CurrentPage is WifiItemPage wifiPage && wifiPage.Wifis != null, 20);
            var wifi = (WifiItemPage)Screen;
            Assert.True(Printed(mark, "Wi-Fi: connected to BrimeRiaSU01"));
            Assert.Equal(new[] { "Casa", "Ufficio" }, wifi.Wifis.Select(w => w.Name));
            Ui(() =>
            {
                Find<Picker>(wifi).SelectedIndex = 0;
                Find<Entry>(wifi).Text = "segreta";
            });
            Tap(Find<Button>(wifi));
            Until(() => AndroidScreen.CurrentPage is ItemSWDetailPage detail && detail.Title == "SU01", 40);
            Assert.False(app.Proxy["SU01"].Setup);
            Assert.True(Printed(mark, "Wi-Fi: connected to Casa"));
            Until(() => Stored<ItemSW>("SU01")?.SwType == "2");
        }
    }
}
