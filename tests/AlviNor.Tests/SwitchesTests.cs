/*
 * UI tests for the first shell tab, whose list holds ItemSW rows. Actions go through Touch, Tap
 * and view changes inside Ui. Each effect is then awaited with Until on the list row, on app.Proxy
 * device state, on the stored ItemSW or on printed output. The detail test walks one item through
 * saving, reopening, the signal alert and removal, and then resets a second item.
 */
using AlviNor.Models;
using AlviNor.ViewModels;
using AlviNor.Views;
using Xamarin.Forms;
using Xunit;
using static AlviNor.Tests.AppFixture;

namespace AlviNor.Tests
{
    [Collection("App")]
    public class SwitchesTests
    {
        readonly AppFixture app;

        public SwitchesTests(AppFixture app) { this.app = app; }

        [Fact]
        public void ListShowsPolledOutputsAndTogglesTheTappedOne()
        {
            var list = ShowTab<ItemsSWPage>(0);
            Until(() => Listed<ItemSW>(list, "SW02")?.Command == "icon_sw_on.png");
            // Command1 is read without waiting because the Until above already found the row.
            Assert.Equal("icon_sw_off.png", Listed<ItemSW>(list, "SW02").Command1);
            Touch("tap SW02 1");
            // The tap must reach the device as out1=1 before the stored item shows statusOut1 as
            // true.
            Until(() => app.Proxy["SW02"].State["out1"] == "1");
            Until(() => Stored<ItemSW>("SW02").statusOut1);

            Until(() => Listed<ItemSW>(list, "SWX9")?.Offline == true);
            var mark = Mark;
            Touch("tap SWX9 0");
            Until(() => Printed(mark, "Toast: Dispositivo offline."));
            // Besides the offline toast, the sending toast must not appear, so no command goes out
            // for an offline device.
            Assert.False(Printed(mark, "Toast: Invio comando..."));
        }

        [Fact]
        public void DetailStoresModeAndNameShowsSignalRemovesAndResets()
        {
            var list = ShowTab<ItemsSWPage>(0);
            Until(() => Listed<ItemSW>(list, "SW03")?.lastStatus != null);
            Touch("open SW03");
            Until(() => AndroidScreen.CurrentPage is ItemSWDetailPage);
            var detail = Screen;
            Ui(() =>
            {
                Find<Entry>(detail).Text = "Cucina";
                // Both views are set in one Ui call so the save below sees the new name and the
                // new mode together.
                Find<Picker>(detail).SelectedItem = "Pulsante (5 secondi)";
            });
            Tap(Find<Button>(detail, 0));
            // The 5 second button mode must arrive on the device as timer=5000 and be stored as
            // statusTimer 5000 together with the new name.
            Until(() => app.Proxy["SW03"].State["timer"] == "5000");
            Until(() => Stored<ItemSW>("SW03").statusTimer == 5000 && Stored<ItemSW>("SW03").Description == "Cucina");

            Until(() => AndroidScreen.CurrentPage == list);
            Touch("open SW03");
            Until(() => AndroidScreen.CurrentPage is ItemSWDetailPage);
            detail = Screen;
            // After reopening, the view model's selectedMode must again be the mode that was
            // saved.
            Assert.Equal("Pulsante (5 secondi)", ((ItemSWDetailViewModel)detail.BindingContext).selectedMode);
            var mark = Mark;
            Tap(Find<Button>(detail, 1));
            // Button 1 raises the signal alert, and for -60 dBm it must report OTTIMA.
            Until(() => Printed(mark, "Alert \"Segnale\": Potenza segnale Wifi: OTTIMA (-60 dBm)"));
            Tap(Find<Button>(detail, 2));
            Until(() => Stored<ItemSW>("SW03") == null && Listed<ItemSW>(list, "SW03") == null);

            Until(() => Listed<ItemSW>(list, "SW04") != null);
            Touch("open SW04");
            Until(() => AndroidScreen.CurrentPage is ItemSWDetailPage);
            // Button 3 on SW04 must leave the device with Setup set and remove the item from
            // storage.
            Tap(Find<Button>(Screen, 3));
            Until(() => app.Proxy["SW04"].Setup && Stored<ItemSW>("SW04") == null);
        }
    }
}
