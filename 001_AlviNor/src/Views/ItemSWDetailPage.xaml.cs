/*
 * Xamarin.Forms page for one device item that changes its pulse mode, removes it from the list,
 * resets it to factory data, or shows its signal strength. The constructor maps the item's
 * statusTimer to one of four entries in Modes. Save maps the chosen entry back to a timer value
 * and a command, sends the command through the view model's Webservice, broadcasts UpdateItem,
 * then closes the page. Both the remove button and the reset flow go through Delete_Clicked.
 * Status messages are shown through the IToast service resolved from DependencyService.
 */
using System;
using System.ComponentModel;
using AlviNor.ViewModels;
using Xamarin.Forms;

namespace AlviNor.Views
{
    [DesignTimeVisible(false)]
    public partial class ItemSWDetailPage : ContentPage
    {
        ItemSWDetailViewModel viewModel;

        /// <summary>
        /// Resolves the platform IToast implementation on each call and passes the message to its
        /// ShortAlert.
        /// </summary>
        public void ShortAlert(String message)
        {
            var toast = DependencyService.Get<Services.IToast>();
            toast.ShortAlert(message);
        }
        
        public ItemSWDetailPage(ItemSWDetailViewModel viewModel)
        {
            InitializeComponent();
            // Thresholds are checked from highest to lowest, so Modes must hold at least four
            // entries. For example, 5000 gives Modes[2], 1500 gives Modes[1], and anything under
            // 1000 gives Modes[0]. The 2000 that Save stores for index 1 maps back to Modes[1].
            if (viewModel.Item.statusTimer >= 10000) { viewModel.selectedMode = viewModel.Modes[3]; } else
            {
                if (viewModel.Item.statusTimer >= 5000) { viewModel.selectedMode = viewModel.Modes[2]; } else
                {
                    if (viewModel.Item.statusTimer >= 1000) { viewModel.selectedMode = viewModel.Modes[1]; } else { viewModel.selectedMode = viewModel.Modes[0];  }
                }
            }
            
            BindingContext = this.viewModel = viewModel;
        }

        /// <summary>
        /// Builds a sample item with a fixed Id and Description so the page can be created without
        /// a real item.
        /// </summary>
        public ItemSWDetailPage()
        {
            InitializeComponent();

            var item = new Models.ItemSW
            {
                Id = "Item 1",
                Description = "This is an item description."
            };

            viewModel = new ItemSWDetailViewModel(item);
            BindingContext = viewModel;
        }
        
        async void Save_Clicked(object sender, EventArgs e)
        {
            ShortAlert("Salvataggio in corso...");


            // The index of the selected mode picks both the stored timer and the command string.
            // Any index other than 1 to 3, including -1 when selectedMode is not in Modes, falls
            // through to step mode with timer 0.
            if (viewModel.Modes.IndexOf(viewModel.selectedMode) == 3)
            {
                viewModel.Item.statusTimer = 10000;
                await viewModel.Webservice.SendCommand(viewModel.Item.Id, "mode-pulse-10000");
            } else
            {
                if (viewModel.Modes.IndexOf(viewModel.selectedMode) == 2)
                {
                    viewModel.Item.statusTimer = 5000;
                    await viewModel.Webservice.SendCommand(viewModel.Item.Id, "mode-pulse-5000");
                }
                else
                {
                    if (viewModel.Modes.IndexOf(viewModel.selectedMode) == 1)
                    {
                        viewModel.Item.statusTimer = 2000;
                        await viewModel.Webservice.SendCommand(viewModel.Item.Id, "mode-pulse-2000");
                    }
                    else
                    {
                        viewModel.Item.statusTimer = 0;
                        await viewModel.Webservice.SendCommand(viewModel.Item.Id, "mode-step");
                    }
                }
            }


            // Subscribers get the updated item only after the command has been awaited, and before
            // the page is popped.
            MessagingCenter.Send(this, "UpdateItem", viewModel.Item);
            await Navigation.PopAsync();

        }

        async void Delete_Clicked(object sender, EventArgs e)
        {

            var buttonClicked = false;
            // A null sender marks a call from Format_Clicked, which has already asked for
            // confirmation. In that case the dialog and both toasts are skipped.
            if (sender == null)
            {
                buttonClicked = true;
            } else
            {
                buttonClicked = await DisplayAlert("Rimuovi", "Sei sicuro di voler rimuovere il dispositivo dalla lista?", "Procedi", "Annulla");
            }
            
            if (buttonClicked)


            {

                if (sender != null) { ShortAlert("Rimozione in corso..."); }

                
                // Deletes the item from the local store by Id, pops the page, and only then
                // announces DeleteItem with the same item.
                await viewModel.DataSWStore.DeleteItemAsync(viewModel.Item.Id);
                await Navigation.PopAsync();
                MessagingCenter.Send(this, "DeleteItem", viewModel.Item);
                viewModel.IsBusy = true;

                if (sender != null) { ShortAlert("Dispositivo rimosso dalla lista."); }
                


                }
            
        }

        async void Format_Clicked(object sender, EventArgs e)
        {

            var buttonClicked = await DisplayAlert("Ripristina dispostivo", "Sei sicuro di voler ripristinare il dispositivo ai dati di fabbrica?", "Procedi", "Annulla");

            if (buttonClicked)
            {

                ShortAlert("Ripristino dati di fabbrica in corso...");


                // An empty string from GetLanIP means the device was not found on the LAN. In that
                // case nothing is deleted or reset.
                String ip = await viewModel.Webservice.GetLanIP(viewModel.Item.Id);

                if (ip != "")
                {

                // Neither Delete_Clicked nor SendReset is awaited, so removal, navigation and the
                // reset request start together. The completion toast follows without waiting for
                // either.
                Delete_Clicked(null, e);

                viewModel.Webservice.SendReset(ip);


                    ShortAlert("Ripristino dati di fabbrica completato.");
                }
                else
                {
                    await DisplayAlert("Errore", @"Il dispositivo non e' stato rilevato nella rete Wifi del dispositivo", "OK");
                }
            }

        }

        async void Rssi_Clicked(object sender, EventArgs e)
        {


            ShortAlert("Analisi in corso...");

             
            // getRssi turns the LAN RSSI reading into a message. An empty message is treated as
            // the device not being found.
            String RssiMsg = viewModel.Item.getRssi(await viewModel.Webservice.GetLanRssi(viewModel.Item.Id));


            if (RssiMsg != "")
            {
                await DisplayAlert("Segnale", RssiMsg, "OK");
            }
            else
            {
                await DisplayAlert("Errore", @"Il dispositivo non e' stato rilevato nella rete Wifi del dispositivo.", "OK");
            }


            
            


        }




    }




}
