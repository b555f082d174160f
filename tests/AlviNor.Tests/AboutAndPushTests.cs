/*
 * Checks the About tab and push handling in the shared app that AppFixture starts once, so each
 * test first shows tab 3 to get back to a known screen. The first test compares the About view
 * model with the device ID, the push token and the address, then expects the site button to print
 * an open-URI line. The second sends one alarm message twice: first on wiselcota99, where no toast
 * or tab change may follow, then on wiselcota03, where a toast, the ALLARMI tab and a stored alarm
 * are expected. Opening the notification is then expected to lead to that tab as well.
 */
using System.Collections.Generic;
using AlviNor.Models;
using AlviNor.Services;
using AlviNor.ViewModels;
using AlviNor.Views;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;
using static AlviNor.Tests.AppFixture;

namespace AlviNor.Tests
{
    [Collection("App")]
    public class AboutAndPushTests
    {
        [Fact]
        public void AboutShowsVersionIdTokenAndAddressAndOpensTheWebSite()
        {
            var about = ShowTab<AboutPage>(3);
            var info = (AboutViewModel)about.BindingContext;
            Assert.False(string.IsNullOrEmpty(info.getVersion));
            Assert.Equal(DependencyService.Get<IGetDeviceInfo>().GetDeviceID(), info.getID);
            Assert.Equal(CrossFirebasePushNotification.Current.Token, info.getToken);
            Assert.False(string.IsNullOrEmpty(info.getIPAddress));
            // Printed only searches the output written after this mark, so lines left by earlier
            // tests cannot satisfy the wait.
            var mark = Mark;
            Tap(Find<Button>(about));
            Until(() => Printed(mark, "Open URI: https://www.vendor.example/"));
        }

        [Fact]
        public void PushOnAnAlarmTopicUpdatesItAndShowsAlarms()
        {
            ShowTab<AboutPage>(3);
            var data = new Dictionary<string, object>
            {
                ["title"] = "Allarme TA03", ["wiselco.id"] = "WiselcoTA03", ["wiselco.status"] = "in0=0|in1=1|in2=0|in3=0|in4=1",
            };
            var mark = Mark;
            // Deliver returns false and raises no event unless the app has subscribed to the
            // topic, so this message must not reach the app.
            CrossFirebasePushNotification.Client.Deliver("wiselcota99", data);
            Ui(() => { });
            Assert.False(Printed(mark, "Toast: Allarme TA03"));
            Assert.IsType<AboutPage>(Screen);

            CrossFirebasePushNotification.Client.Deliver("wiselcota03", data);
            Until(() => Printed(mark, "Toast: Allarme TA03") && TabTitle == "ALLARMI");
            // in1=1 with in4=1 is the case ItemTATests shows setting channel 2 to the alarm icon,
            // so this checks that the pushed status reached the stored TA03.
            Until(() => Stored<ItemTA>("TA03").CH2 == "icon_ta_alarm.png");

            ShowTab<AboutPage>(3);
            // The copy keeps the alarm fields and adds wiselco.type=alarm, which is the only
            // difference from the delivered message.
            CrossFirebasePushNotification.Client.Open("wiselcota03", new Dictionary<string, object>(data) { ["wiselco.type"] = "alarm" });
            Until(() => TabTitle == "ALLARMI");
        }
    }
}
