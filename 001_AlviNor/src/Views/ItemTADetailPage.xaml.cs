/*
 * Code-behind for a detail page that shows one ItemTA through an ItemTADetailViewModel bound as
 * its BindingContext. Button handlers save, remove, factory-reset or query signal strength for the
 * item. Save and remove publish the item through MessagingCenter as "UpdateItem" or "DeleteItem"
 * and pop the page, so subscribers elsewhere can update. Reset and signal requests go through the
 * view model's Webservice, keyed by the item Id. Reset reuses the delete handler with a null
 * sender, which removes the item without confirmation or toasts.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlviNor.Models;
using AlviNor.ViewModels;
using AlviNor.Services;

namespace AlviNor.Views
{
    [DesignTimeVisible(false)]
    public partial class ItemTADetailPage : ContentPage
    {
        /// <summary>
        /// Set by either constructor; every handler reads Item, DataTAStore or Webservice from it.
        /// </summary>
        ItemTADetailViewModel viewModel;
        public void ShortAlert(string message)
        {
            // Resolves the platform's IToast implementation through DependencyService on every
            // call.
            DependencyService.Get<IToast>().ShortAlert(message);

        }
        public ItemTADetailPage(ItemTADetailViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;
        }

        /// <summary>
        /// Builds a sample item so the page still has a bound view model when no caller supplies
        /// one.
        /// </summary>
        public ItemTADetailPage()
        {
            InitializeComponent();

            var item = new ItemTA
            {
                Id = "Item 1",
                Description = "This is an item description."
            };

            viewModel = new ItemTADetailViewModel(item);
            BindingContext = viewModel;
        }
        async void Config_Clicked(object sender, EventArgs e)
        {
        }
        async void Save_Clicked(object sender, EventArgs e)
        {        

            // Called before sending, so subscribers to "UpdateItem" receive the item after its
            // refresh.
            viewModel.Item.refresh();
            MessagingCenter.Send(this, "UpdateItem", viewModel.Item);
            await Navigation.PopAsync();
        }

        async void Delete_Clicked(object sender, EventArgs e)
        {          
            // A null sender marks the internal call from Format_Clicked; the || short-circuits
            // past the confirmation dialog, and the toasts below are skipped the same way.
            if (sender == null || await DisplayAlert("Rimuovi", "Sei sicuro di voler rimuovere il dispositivo dalla lista?", "Procedi", "Annulla"))
            {
                if (sender != null)
                {
                   ShortAlert("Rimozione in corso...");
                }

                // The item is removed from the store by Id before the page is popped and
                // "DeleteItem" is sent.
                await viewModel.DataTAStore.DeleteItemAsync(viewModel.Item.Id);
                await Navigation.PopAsync();

                MessagingCenter.Send(this, "DeleteItem", viewModel.Item);
                viewModel.IsBusy = true;

                if (sender != null)               
                {
                    ShortAlert("Dispositivo rimosso dalla lista.");
                }

            }
        }

        private async void Format_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Ripristina dispostivo", "Sei sicuro di voler ripristinare il dispositivo ai dati di fabbrica?", "Procedi", "Annulla"))
            {
                ShortAlert("Ripristino dati di fabbrica in corso...");
                                          
                // An empty result means no LAN IP was found for the device; the reset is then not
                // sent and an error dialog is shown.
                string result = await viewModel.Webservice.GetLanIP(viewModel.Item.Id);

                if (result != "")
                {                   
                    // Not awaited: the removal runs up to its first await, then SendReset proceeds
                    // with the address.
                    Delete_Clicked(null, e);
                    viewModel.Webservice.SendReset(result);
                    ShortAlert("Ripristino dati di fabbrica completato.");
                    
                }
                else
                {
                    await DisplayAlert("Errore", "Il dispositivo non e' stato rilevato nella rete Wifi del dispositivo", "OK");
                }               


            }
        }

        private async void Rssi_Clicked(object sender, EventArgs e)
        {
            ShortAlert("Analisi in corso...");
            var itemTA = viewModel.Item;
            string final_rssi;
            string data_rssi = await viewModel.Webservice.GetLanRssi(viewModel.Item.Id);


            // getRssi turns the raw webservice data into display text; an empty string is treated
            // as the device not being found.
            final_rssi = itemTA.getRssi(data_rssi);


            if (final_rssi != "")
            {                    
                await DisplayAlert("Segnale", final_rssi, "OK");                    
            }
            else
            {
                await DisplayAlert("Errore", "Il dispositivo non e' stato rilevato nella rete Wifi del dispositivo.", "OK");
            }               

        }
    }
}
