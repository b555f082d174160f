/*
 * On construction, collects the app version, device id, push token and IP address for display, and
 * sets up a command that opens a web page in the browser.
 */
using Plugin.FirebasePushNotification;
using System;
using System.Windows.Input;
using AlviNor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AlviNor.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = "Informazioni su...";
            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://www.vendor.example/"));
            // Any exception is swallowed. A failing step leaves its own property and every one
            // after it null, while the page still opens.
            try
            {
                VersionTracking.Track();
                getVersion = VersionTracking.CurrentVersion;
                getID = DependencyService.Get<IGetDeviceInfo>().GetDeviceID();
                getToken = CrossFirebasePushNotification.Current.Token;
                getIPAddress = DependencyService.Get<IIPAddressManager>().GetIPAddress();
            }
            catch
            {
            }
        }
        public ICommand OpenWebCommand { get; }
        public string getVersion { get; set; }
        public string getID { get; set; }
        public string getToken { get; set; }
        public string getIPAddress { get; set; }
    }
}
