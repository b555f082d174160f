/*
 * UI tests for the third shell tab, whose list holds ItemTM rows: each test shows the tab, acts
 * through Touch and Tap, then polls with Until for the effect on the list, on the device state
 * kept in app.Proxy, on stored items or on printed output.
 */
using AlviNor.Models;
using AlviNor.Views;
using Xamarin.Forms;
using Xunit;
using static AlviNor.Tests.AppFixture;

namespace AlviNor.Tests
{
    [Collection("App")]
    public class ShuttersTests
    {
        readonly AppFixture app;

        public ShuttersTests(AppFixture app) { this.app = app; }

        [Fact]
        public void ListSendsOpenAndClose()
        {
            var list = ShowTab<ItemsTMPage>(2);
            Until(() => Listed<ItemTM>(list, "TM02")?.CommandOn == "icon_tm_open.png");
            // The trailing index picks the command: 0 must make the device's "a" state open and 1
            // must make it close, as the waits below require.
            Touch("tap TM02 0");
            Until(() => app.Proxy["TM02"].State["a"] == "open");
            Touch("tap TM02 1");
            Until(() => app.Proxy["TM02"].State["a"] == "close");

            Until(() => Listed<ItemTM>(list, "TMX9")?.Offline == true);
            // The mark is taken just before the tap and handed to Printed, so the toast check is
            // tied to this tap.
            var mark = Mark;
            Touch("tap TMX9 0");
            Until(() => Printed(mark, "Toast: Dispositivo offline."));
        }

        [Fact]
        public void DetailRenamesAndRemoves()
        {
            var list = ShowTab<ItemsTMPage>(2);
            Until(() => Listed<ItemTM>(list, "TM03") != null);
            Touch("open TM03");
            Until(() => AndroidScreen.CurrentPage is ItemTMDetailPage);
            // The Entry text is set inside Ui because it is a view change, while Tap is called
            // directly.
            Ui(() => Find<Entry>(Screen).Text = "Salotto");
            Tap(Find<Button>(Screen, 0));
            Until(() => Stored<ItemTM>("TM03").Description == "Salotto");

            Until(() => AndroidScreen.CurrentPage == list);
            Touch("open TM03");
            Until(() => AndroidScreen.CurrentPage is ItemTMDetailPage);
            // Button index 2 removes the item, so the wait needs it gone from both storage and the
            // list.
            Tap(Find<Button>(Screen, 2));
            Until(() => Stored<ItemTM>("TM03") == null && Listed<ItemTM>(list, "TM03") == null);
        }
    }
}
