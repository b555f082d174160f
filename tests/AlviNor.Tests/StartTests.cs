/*
 * Checks the app's state right after start: the shell offers four tabs in this order, the first
 * tab's page has appeared, and push topics are subscribed.
 */
using System.Linq;
using AlviNor.Views;
using Plugin.FirebasePushNotification;
using Xunit;
using static AlviNor.Tests.AppFixture;

namespace AlviNor.Tests
{
    [Collection("App")]
    public class StartTests
    {
        [Fact]
        public void StartShowsFourTabsAndSubscribesPushTopics()
        {
            Assert.Equal(new[] { "UTENZE", "ALLARMI", "TAPPARELLE", "INFO" }, Ui(() => Shell.CurrentItem.Items.Select(t => t.Title).ToArray()));
            Assert.Contains(Android.Launcher.Output, l => l.Contains("Page appearing: Shell tab UTENZE: ItemsSWPage"));
            // The device topic is polled with Until because subscription can finish after start,
            // and general is then asserted once.
            Until(() => CrossFirebasePushNotification.Current.SubscribedTopics.Contains("wiselcota02"));
            Assert.Contains("general", CrossFirebasePushNotification.Current.SubscribedTopics);
        }
    }
}
