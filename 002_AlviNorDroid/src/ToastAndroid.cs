/*
 * Shows Android toasts for shared code, registered with DependencyService as IToast. LongAlert and
 * ShortAlert differ only in display length, and both use the application context, so no activity
 * is needed.
 */
using Android.Widget;
using AlviNor.Services;

[assembly: Xamarin.Forms.Dependency(typeof(AlviNor.Droid.ToastAndroid))]
namespace AlviNor.Droid
{
    class ToastAndroid : IToast
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
