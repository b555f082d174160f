/*
 * Code-behind for a page that lists ItemTA entries through an ItemsTAViewModel set as its binding
 * context. It opens a detail page for tapped items and for items announced by an "AddedItem"
 * message from NewItemPage. A repeating timer sends an "UpdateItem" message every 10 seconds while
 * the page is visible.
 */
using System;
using System.ComponentModel;

using AlviNor.Models;
using AlviNor.Views;
using AlviNor.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviNor.Views
{
    [DesignTimeVisible(false)]
    public partial class ItemsTAPage : ContentPage
    {
        ItemsTAViewModel viewModel;

        public ItemsTAPage()
        {
            InitializeComponent();

            // The field keeps the view model so the handlers can reach its store and IsBusy.
            BindingContext = viewModel = new ItemsTAViewModel();

            // Push the Item View
            MessagingCenter.Subscribe<NewItemPage, ItemTA>(this, "AddedItem", async (obj, item) =>
            {
                await Navigation.PushAsync(new ItemTADetailPage(new ItemTADetailViewModel(item)));
            });


            // every 10 seconds, ask for an update of the items while the page is visible
            Device.StartTimer(TimeSpan.FromSeconds (10), () =>
            {
                // The timer callback may run off the UI thread, so the visibility check and the
                // send are marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (this.IsVisible == true)
                    {
                        //Message -> true -> update the items
                        MessagingCenter.Send<ItemsTAPage, ItemTA>(this, "UpdateItem", null);
                    }
                });
                return true; // True = Repeat again the timer, False = Stop the timer
            });
        
        
        }

        async void OnItemSelected(object sender, EventArgs args)
        {
            // The sender's binding context is expected to be an ItemTA; any other type makes the
            // cast throw.
            var item = (ItemTA)((BindableObject)sender).BindingContext;

            await Navigation.PushAsync(new ItemTADetailPage(new ItemTADetailViewModel(item)));
        }

        async void OnActionClicked(object sender, EventArgs args)
        {
            var item = (ItemTA)((BindableObject)sender).BindingContext;

            // Offline items are left untouched; online ones are reset before being saved, so the
            // store receives the reset state.
            if (item.Offline == false)
            {
                item.reset();
                await viewModel.DataTAStore.UpdateItemAsync(item);
                viewModel.IsBusy = true;
            }
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new NewItemPage()));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // IsBusy is raised here only when the list is still empty.
            if (viewModel.Items.Count == 0)
                viewModel.IsBusy = true;
        }
    }
}
