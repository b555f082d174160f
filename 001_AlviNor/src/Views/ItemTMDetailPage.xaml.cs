/*
 * Shows one ItemTM through an ItemTMDetailViewModel and lets the user save it, remove it,
 * factory-reset the device or check its signal. Save and remove broadcast the item over
 * MessagingCenter ("UpdateItem" or "DeleteItem") and then pop the page. Reset first asks
 * viewModel.Webservice for the device's LAN IP, then reuses the remove handler before sending the
 * reset. The signal check reads the LAN RSSI and lets the item format it.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using AlviNor.Models;
using AlviNor.ViewModels;
using AlviNor.Services;

namespace AlviNor.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
    public partial class ItemTMDetailPage : ContentPage
    {
        /// <summary>
        /// Used by every handler; either constructor sets it.
        /// </summary>
        private ItemTMDetailViewModel viewModel;

        public void ShortAlert(string message)
        {
            // The platform's IToast implementation is looked up on each call.
            DependencyService.Get<IToast>().ShortAlert(message);
        }
        public ItemTMDetailPage(ItemTMDetailViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;
        }

        /// <summary>
        /// Builds a placeholder item so the page can render without a view model from the caller.
        /// </summary>
        public ItemTMDetailPage()
        {
            InitializeComponent();

            var item = new ItemTM
            {
                Id = "Item 1",
                Description = "This is an item description."
            };

            viewModel = new ItemTMDetailViewModel(item);
            BindingContext = viewModel;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "UpdateItem", viewModel.Item);
            await Navigation.PopAsync();
        }

        async void Delete_Clicked(object sender, EventArgs e)
        {
            // A null sender marks the internal call from Format_Clicked: the || short-circuits, so
            // no confirmation dialog appears and both toasts are skipped.
            if (sender == null ||  await this.DisplayAlert("Rimuovi", "Sei sicuro di voler rimuovere il dispositivo dalla lista?", "Procedi", "Annulla")){

               if (sender != null) 
                    ShortAlert("Rimozione in corso...");

                // The store deletion is awaited before the page pops and "DeleteItem" is sent.
                await viewModel.DataTMStore.DeleteItemAsync(viewModel.Item.Id);
                await Navigation.PopAsync();

                MessagingCenter.Send(this, "DeleteItem", viewModel.Item);
                viewModel.IsBusy = true;

                if (sender != null)
                    ShortAlert("Dispositivo rimosso dalla lista.");
            
            }
        }
        async void Format_Clicked(object sender, EventArgs e)
        {
            if (await this.DisplayAlert("Ripristina dispostivo", "Sei sicuro di voler ripristinare il dispositivo ai dati di fabbrica?", "Procedi", "Annulla"))
            {
                this.ShortAlert("Ripristino dati di fabbrica in corso...");

                var DeviceIP = await viewModel.Webservice.GetLanIP(viewModel.Item.Id);

                // An empty IP means the device was not found on the LAN, so nothing is removed or
                // reset.
                if (DeviceIP != "")
                {
                    // The async void handler runs only up to its first await before SendReset is
                    // called.
                    this.Delete_Clicked(null, e);
                    viewModel.Webservice.SendReset(DeviceIP);
                    this.ShortAlert("Ripristino dati di fabbrica completato.");
                }
                else
                    await DisplayAlert("Errore","Il dispositivo non e' stato rilevato nella rete Wifi del dispositivo", "OK");
            }
        }

        async void Rssi_Clicked(object sender, EventArgs e)
        {
            this.ShortAlert("Analisi in corso...");

            var item = viewModel.Item;
            var rssiLan = await viewModel.Webservice.GetLanRssi(viewModel.Item.Id);
            string rssi = item.getRssi(rssiLan);

            // getRssi returns an empty string when the raw LAN value yields no reading.
            if (rssi != "") 
                await DisplayAlert("Segnale", rssi, "OK");
            else
                 await DisplayAlert("Errore", "Il dispositivo non e' stato rilevato nella rete Wifi del dispositivo.", "OK");
        }
    }
}
