/*
 * Lets the user pick a Wi-Fi network from a list fetched through the webservice and send its name
 * and a password back. The constructor starts an asynchronous fill that parses the reply and binds
 * the page to itself only after the list is built. Saving sends the settings, disconnects Wi-Fi
 * through the platform connector, waits, closes the modal page and broadcasts "WifiDone".
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using AlviNor.Models;
using Xamarin.Forms;
using AlviNor.Views;
using Xamarin.Essentials;
using AlviNor.Services;
using Plugin.FirebasePushNotification;
using System.Threading.Tasks;

namespace AlviNor.Views
{
    [DesignTimeVisible(false)]
    public partial class WifiItemPage : ContentPage
    {
        public ObservableCollection<WifiBase> Wifis { get; set; }
        public WifiBase SelectedWifi { get; set; }
        public string Password { get; set; }

        public WebserviceClass Webservice => DependencyService.Get<WebserviceClass>();

        public void LongAlert(string message)
        {
            var toast = DependencyService.Get<IToast>();
            toast.LongAlert(message);
        }

        public void ShortAlert(string message)
        {
            var toast = DependencyService.Get<IToast>();
            toast.ShortAlert(message);
        }

        public WifiItemPage()
        {
            InitializeComponent();

            // FillWifis is async void and not awaited, so the constructor returns before the list
            // arrives.
            FillWifis();
        }

        async void FillWifis()
        {
            ObservableCollection<WifiBase> ws = new ObservableCollection<WifiBase>();
            
            var web = await Webservice.GetWifis();

            if (web == null)
                return;

            // Entries are separated by '|'; each entry containing '=' yields the text between its
            // first and second '=', so "ssid=Home" gives "Home".
            var wifi = web.Split('|');

            foreach (var line in wifi)
            {
                if (line.Contains("="))
                {
                    WifiBase w = new WifiBase();
                    w.Name = line.Split('=')[1];
                    if (!w.Name.StartsWith("BrimeRia"))
                    {
                        bool isPresent = false;
                        // A linear scan drops repeated names, keeping the first occurrence.
                        foreach (var f in ws)
                        {
                            if (f.Name == w.Name)
                                isPresent = true;
                        }

                        if (!isPresent)
                            ws.Add(w);
                    }
                }
            }

            Wifis = ws;

            // Binding only after Wifis is set makes bindings read the filled list; a null reply
            // leaves the page unbound.
            BindingContext = this;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            // Without a selection nothing is sent; Password may still be null.
            if (SelectedWifi == null)
                return;

            LongAlert("Configurazione in corso...");
            await Webservice.SetWifi(SelectedWifi.Name, Password);

            await Task.Delay(1000);
            var wifiConnector = DependencyService.Get<IWifiConnector>();

            LongAlert("Caricamento in corso...");
            wifiConnector.DisconnectWifi();
            // Together with the earlier wait, this pauses about eleven seconds before closing.
            await Task.Delay(5000);
            LongAlert("Caricamento in corso...");
            await Task.Delay(5000);

            await Navigation.PopModalAsync();

            MessagingCenter.Send<WifiItemPage, string>(this, "WifiDone", null);
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
