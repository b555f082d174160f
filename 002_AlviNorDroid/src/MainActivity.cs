/*
 * Android launcher activity that starts the app. It initialises Xamarin.Forms, then loads the
 * shared App, then hands its launching Intent to the Firebase push plugin so that a notification
 * which opened the app is processed. Init has to come before App is created.
 */
using Android.App;
using Android.OS;
using Plugin.FirebasePushNotification;

namespace AlviNor.Droid
{
    [Activity(Label = "AlviNor", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
            FirebasePushNotificationManager.ProcessIntent(this, Intent);
        }
    }
}
