/*
 * Gives shared code the Android device ID, the Settings.Secure ANDROID_ID string, as the
 * DependencyService implementation of IGetDeviceInfo.
 */
using Android.Provider;
using AlviNor.Services;

[assembly: Xamarin.Forms.Dependency(typeof(AlviNor.Droid.GetDeviceInfoAndroid))]
namespace AlviNor.Droid
{
    class GetDeviceInfoAndroid : IGetDeviceInfo
    {
        public string GetDeviceID()
        {
            return Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}
