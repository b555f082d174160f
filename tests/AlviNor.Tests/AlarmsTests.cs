/*
 * Checks the alarm list and detail pages in the shared app. TA02 is served with in0=1 but stored
 * after a reset, so channel 1 should show the alarm icon until the list's touch command resets it
 * in both the store and the list. The proxy records a token only on a get-status that carries one,
 * which is how the test checks that the push token was sent. The second test edits TA04's detail
 * and expects the saved channel name and the hidden channel 2.
 */
using AlviNor.Models;
using AlviNor.Views;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;
using static AlviNor.Tests.AppFixture;

namespace AlviNor.Tests
{
    [Collection("App")]
    public class AlarmsTests
    {
        readonly AppFixture app;

        public AlarmsTests(AppFixture app) { this.app = app; }

        [Fact]
        public void ListShowsChannelInAlarmUntilItsButtonResetsIt()
        {
            var list = ShowTab<ItemsTAPage>(1);
            Until(() => Listed<ItemTA>(list, "TA02")?.CH1 == "icon_ta_alarm.png");
            Assert.Equal("icon_ta_ok.png", Listed<ItemTA>(list, "TA02").CH2);
            Assert.Equal(CrossFirebasePushNotification.Current.Token, app.Proxy["TA02"].Token);
            // The touch line is handed to the screen as a console line would be, so the list item
            // gets a real tap.
            Touch("tap TA02 0");
            Until(() => Stored<ItemTA>("TA02").CH1 == "icon_ta_ok.png" && Listed<ItemTA>(list, "TA02").CH1 == "icon_ta_ok.png");
        }

        [Fact]
        public void DetailStoresChannelNamesAndEnabledSwitches()
        {
            var list = ShowTab<ItemsTAPage>(1);
            Until(() => Listed<ItemTA>(list, "TA04") != null);
            Touch("open TA04");
            Until(() => AndroidScreen.CurrentPage is ItemTADetailPage);
            var detail = Screen;
            Ui(() =>
            {
                // The index counts matching descendants from zero, so the second Entry and the
                // second Switch are edited, and these map to CH1_Description and CH2_Visible.
                Find<Entry>(detail, 1).Text = "Porta";
                Find<Switch>(detail, 1).IsToggled = false;
            });
            Tap(Find<Button>(detail, 0));
            Until(() => Stored<ItemTA>("TA04").CH1_Description == "Porta" && !Stored<ItemTA>("TA04").CH2_Visible);
        }
    }
}
