/*
 * Shows a list of switch devices and lets the user open one or send it a command. The constructor
 * binds the page to a new view model and subscribes to "AddedItem", so a newly created item opens
 * straight in its detail page. A repeating timer broadcasts "UpdateItem" while the page is
 * visible. Each action button passes a channel suffix to ActionSend. ActionSend sends the command,
 * flips the matching local output flag, saves the item and broadcasts it.
 */
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AlviNor.Models;
using AlviNor.Views;
using AlviNor.ViewModels;

namespace AlviNor.Views
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsSWPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and also set as BindingContext; ActionSend uses its
        /// Webservice and DataSWStore.
        /// </summary>
        ItemsSWViewModel viewModel;
        
        public ItemsSWPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new ItemsSWViewModel();

            MessagingCenter.Subscribe<NewItemPage, ItemSW>(this, "AddedItem", async (obj, item) =>
            {
                await Navigation.PushAsync(new ItemSWDetailPage(new ItemSWDetailViewModel(item)));
            });

            // Returning true keeps the timer firing every 10 seconds; the visibility check runs on
            // the main thread and sends a null item as payload.
            Device.StartTimer(new TimeSpan(0, 0, 10), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (this.IsVisible == true)
                    {
                        MessagingCenter.Send<ItemsSWPage, ItemSW>(this, "UpdateItem", null);
                    }
                });
                return true;
            });
        }


        async void OnItemSelected(object sender, EventArgs args)
        {
            // The tapped element's BindingContext must be an ItemSW, or the cast throws.
            ItemSW item = (ItemSW)((BindableObject)sender).BindingContext;
            await Navigation.PushAsync(new ItemSWDetailPage(new ItemSWDetailViewModel(item)));
        }

        private async void ActionSend(System.Object sender, String ch)
        {
            var item = (ItemSW)((BindableObject)sender).BindingContext;
            // Offline is checked first; a null lastStatus is treated as a previous command still
            // pending.
            if (item.Offline == true)
            {
                viewModel.ShortAlert("Dispositivo offline.");
            }
            else
            if (item.lastStatus == null)
            {
                viewModel.ShortAlert("Attendere la fine del precedente comando.");
            }
            else
            {
                viewModel.ShortAlert("Invio comando...");
                // The suffix is appended to the command, e.g. "2" gives "click2" and "" gives
                // "click".
                await viewModel.Webservice.SendCommand(item.Id, "click" + ch);

                item.needRefresh = true;
                item.changing();
                // The flag is flipped locally between changing() and refresh(); any other suffix
                // leaves every flag unchanged.
                switch (ch)
                {
                    case "": item.statusOut = !item.statusOut; break;
                    case "1": item.statusOut1 = !item.statusOut1; break;
                    case "2": item.statusOut2 = !item.statusOut2; break;
                    case "3": item.statusOut3 = !item.statusOut3; break;
                }
                item.refresh();
                await viewModel.DataSWStore.UpdateItemAsync(item);

                MessagingCenter.Send(this, "UpdateItem", item);
            }
        }

        async void OnActionClicked(object sender, EventArgs args)
        {
            // The empty suffix targets the main output, statusOut.
            ActionSend(sender, "");
        }

        async void OnAction1Clicked(object sender, EventArgs args)
        {
            ActionSend(sender, "1");
        }

        async void OnAction2Clicked(object sender, EventArgs args)
        {
            ActionSend(sender, "2");
        }

        async void OnAction3Clicked(object sender, EventArgs args)
        {
            ActionSend(sender, "3");
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new NewItemPage()));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // IsBusy is set only when the list is empty, such as on first appearance.
            if (viewModel.Items.Count == 0)
            {
                viewModel.IsBusy = true;
            }
        }
    }
}
