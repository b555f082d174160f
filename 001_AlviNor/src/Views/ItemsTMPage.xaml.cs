/*
 * Shows a list of ItemTM entries bound to an ItemsTMViewModel and sends "open" or "close" commands
 * for them through the view model's Webservice. A detail page opens when an item is tapped or when
 * a NewItemPage sends "AddedItem". A 10-second timer posts a null "UpdateItem" message on the main
 * thread while the page is visible. After a command, and on appearing with an empty list, the page
 * sets IsBusy to true.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using AlviNor.Models;
using AlviNor.ViewModels;

namespace AlviNor.Views
{
    [DesignTimeVisible(false)]
    public partial class ItemsTMPage : ContentPage
    {
        ItemsTMViewModel viewModel;

        public ItemsTMPage()
        {
            InitializeComponent();

            // The same instance is kept in the field so that the handlers below can reach
            // Webservice, DataTMStore and IsBusy.
            BindingContext = viewModel = new ItemsTMViewModel();

            // Each "AddedItem" message from a NewItemPage pushes a detail page for the new item
            // onto this page's navigation stack.
            MessagingCenter.Subscribe<NewItemPage, ItemTM>(this, "AddedItem", async (obj, item) =>
            {
                await Navigation.PushAsync(new ItemTMDetailPage(new ItemTMDetailViewModel(item)));
            });

            // Avvia un timer per aggiornare periodicamente lo stato delle tapparelle
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (IsVisible) // Visibile solo se la pagina è egettivamente visibile
                        MessagingCenter.Send<ItemsTMPage, ItemTM>(this, "UpdateItem", null); // Invia messaggio ad ItemsTMViewModel per aggiornare lo stato delle tapparelle
                });
                // Returning true keeps the timer repeating; it keeps firing while the page is
                // hidden, and only the send is skipped.
                return true;
            });

        }

        async void OnItemSelected(object sender, EventArgs args)
        {
            // The tapped element's BindingContext is the ItemTM it displays; the cast throws if it
            // holds another type.
            var item = (ItemTM)((BindableObject)sender).BindingContext;
            await Navigation.PushAsync(new ItemTMDetailPage(new ItemTMDetailViewModel(item)));
        }

        async void OnActionOnClicked(object sender, EventArgs args)
        {
            var btn = (BindableObject)sender;
            var item = (ItemTM)btn.BindingContext;

            // Se la tapparella è offline, avverte l'utente senza inviare il comando
            if (item.Offline)
            {
                viewModel.ShortAlert("Dispositivo offline.");
                return;
            }

            viewModel.ShortAlert("Invio apertura...");

            // The send is awaited first, so if SendCommand throws, the item is not marked for
            // refresh and the store is not updated.
            await viewModel.Webservice.SendCommand(item.Id, "open");

            // Forza aggiornamento stato
            item.needRefresh = true;
            item.changing();
            await viewModel.DataTMStore.UpdateItemAsync(item);

            viewModel.IsBusy = true;
        }

        async void OnActionOffClicked(object sender, EventArgs args)
        {
            var btn = (BindableObject)sender;
            var item = (ItemTM)btn.BindingContext;

            // Se la tapparella è offline, avverte l'utente senza inviare il comando
            if (item.Offline)
            {
                viewModel.ShortAlert("Dispositivo offline.");
                return;
            }

            viewModel.ShortAlert("Invio chiusura...");

            // Same order as the open handler, with "close" as the command.
            await viewModel.Webservice.SendCommand(item.Id, "close");

            // Forza aggiornamento stato
            item.needRefresh = true;
            item.changing();
            await viewModel.DataTMStore.UpdateItemAsync(item);
            
            viewModel.IsBusy = true;
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new NewItemPage()));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // IsBusy is set here only when the list is empty, so coming back to a page that
            // already has items does not set it again.
            if (viewModel.Items.Count == 0)
                viewModel.IsBusy = true;
        }
    }
}
