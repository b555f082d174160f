/*
 * Keeps the observable ItemSW list in step with the local store and a remote status service. Page
 * messages add, update or delete records, and each update or delete ends in a full reload. A
 * reload merges stored records into the list by Id. It then polls the service for each record,
 * applies a changed status, saves the record and, on Android, reinserts its row.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using AlviNor.Models;
using Xamarin.Forms;
using AlviNor.Views;

namespace AlviNor.ViewModels
{
    public class ItemsSWViewModel : BaseViewModel
    {
        public ObservableCollection<ItemSW> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        public ItemsSWViewModel()
        {
            Title = "Utenze";
            Items = new ObservableCollection<ItemSW>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            // A new record goes into both the list and the store only when no stored record shares
            // its Id; otherwise the message is ignored.
            MessagingCenter.Subscribe<NewItemPage, ItemSW>(this, "AddItem", async (obj, item) =>
            {
                bool found = false;
                var items = await DataSWStore.GetItemsAsync(true);
                foreach (var i in items)
                {
                    if (i.Id == item.Id)
                    {
                        found = true;
                    }
                }
                if (found == false)
                {
                    Items.Add(item);
                    await DataSWStore.AddItemAsync(item);
                }
            });
            // The same save-then-reload runs for update messages from each of the three page types
            // subscribed here.
            MessagingCenter.Subscribe<ItemsSWPage, ItemSW>(this, "UpdateItem", async (obj, item) =>
            {
                await DataSWStore.UpdateItemAsync(item);
                await ExecuteLoadItemsCommand();
            });
            MessagingCenter.Subscribe<ItemSWDetailPage, ItemSW>(this, "UpdateItem", async (obj, item) =>
            {
                await DataSWStore.UpdateItemAsync(item);
                await ExecuteLoadItemsCommand();
            });
            MessagingCenter.Subscribe<WifiItemPage, ItemSW>(this, "UpdateItem", async (obj, item) =>
            {
                await DataSWStore.UpdateItemAsync(item);
                await ExecuteLoadItemsCommand();
            });
            // Clearing first matters: the merge step only replaces or appends and never removes,
            // so a record gone from the store would otherwise stay listed.
            MessagingCenter.Subscribe<ItemSWDetailPage, ItemSW>(this, "DeleteItem", async (obj, item) =>
            {
                Items.Clear();
                await ExecuteLoadItemsCommand();
            });
        }

        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                var items = await DataSWStore.GetItemsAsync(true);
                // Merge by Id: a list entry with a matching Id is replaced by the stored instance,
                // and a stored record with no match is appended.
                foreach (ItemSW item in items)
                {
                    bool found = false;
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (Items[i].Id == item.Id)
                        {
                            Items[i] = item;
                            found = true;
                        }
                    }
                    if (found == false)
                    {
                        Items.Add(item);
                    }
                }
                foreach (var item in items)
                {
                    // The merge loop put this same instance into Items, so it is normally found
                    // here.
                    var index = Items.IndexOf(item);
                    if (index > -1)
                    {
                        item.needRefresh = false;
                        var status = await Webservice.GetStatus(item.Id);
                        // Only frozen items, or items whose status text differs from the last one
                        // seen, go on. An unchanged status skips the item without saving. A frozen
                        // item keeps its status untouched but is still saved.
                        if (item.freezed() || item.lastStatus != status)
                        {
                            if (!item.freezed())
                            {
                                item.lastStatus = status;
                                // A status that passes the check is applied to the item; one that
                                // fails marks it offline.
                                var rtn = await Webservice.statusCheck(status);
                                if (rtn == true)
                                {
                                    item.FromStatus(status);
                                }
                                else
                                {
                                    item.offline();
                                }
                            }
                            await DataSWStore.UpdateItemAsync(item);
                            // Removing and reinserting at the same index makes the collection
                            // raise change notifications for that row.
                            if (index > -1 && Device.RuntimePlatform == "Android")
                            {
                                Items.RemoveAt(index);
                                Items.Insert(index, item);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends the whole pass; items already handled keep their changes.
                ShortAlert("Aggiornamento non riuscito.");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
