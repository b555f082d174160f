// Stand-in for the push plugin's Android part: Initialize gives the push client a fresh token, and
// ProcessIntent opens the notification an Intent carries (its "from" extra is the topic).
using System.Collections.Generic;
using System.Linq;

namespace Plugin.FirebasePushNotification
{
    public static class FirebasePushNotificationManager
    {
        public static void Initialize(Android.Content.Context context, bool resetToken)
        {
            CrossFirebasePushNotification.Client.RefreshToken();
            Android.Launcher.Print("Push: initialised, token " + CrossFirebasePushNotification.Current.Token);
        }

        public static void ProcessIntent(Android.App.Activity activity, Android.Content.Intent intent)
        {
            var extras = intent?.Extras;
            var from = extras?.GetString("from");
            if (from == null) return;
            var data = extras.KeySet().ToDictionary(k => k, k => (object)extras.GetString(k));
            CrossFirebasePushNotification.Client.Open(from.Replace("/topics/", ""), data);
        }
    }
}
