/*
 * A modal page takes a device code and turns it into a typed device item that other pages receive
 * through MessagingCenter. The code is looked up through the injected web service: when the status
 * check passes and the device answers locally, its firmware string picks which item type is built;
 * when the status check fails, the page tries to join the device's Wi-Fi network and opens
 * WifiItemPage. A "WifiDone" message from that page reruns the same save flow, so Save_Clicked
 * must tolerate a null sender. The ignorePing field carries a choice from one Save_Clicked call
 * into the next.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using AlviNor.Models;
using AlviNor.Services;


namespace AlviNor.Views
{
    [DesignTimeVisible(false)]
    public partial class NewItemPage : ContentPage
    {
        /// <summary>
        /// Edited through the XAML bindings, because the constructor makes the page its own binding
        /// context; Save_Clicked also rewrites Id in place.
        /// </summary>
        public ItemsBase Item { get; set; }

        /// <summary>
        /// Resolved through DependencyService on every access rather than cached.
        /// </summary>
        public WebserviceClass Webservice => DependencyService.Get<WebserviceClass>();

        public IWifiConnector wifiConnector => DependencyService.Get<IWifiConnector>();

        /// <summary>
        /// Resolves the toast service on each call, as ShortAlert does.
        /// </summary>
        public void LongAlert(string message)
        {
            var toastMessage = DependencyService.Get<IToast>();
            toastMessage.LongAlert(message);
        }

        public void ShortAlert(string message)
        {
            var toastMessage = DependencyService.Get<IToast>();
            toastMessage.ShortAlert(message);
        }

        public NewItemPage()
        {
            InitializeComponent();

            Item = new ItemsBase()
            {
                Id = "",
                Description = "Nuovo dispositivo."
            };

            // Lets bindings such as Item.Id resolve against this page's own properties.
            BindingContext = this;


            // The form and the loading view are toggled as a pair; Save_Clicked swaps them and
            // restores them at its end.
            myStackMain.IsVisible = true;
            myStackLoading.IsVisible = false;

            MessagingCenter.Subscribe<WifiItemPage, string>(this, "WifiDone", async (obj, itm) =>
            {
                // A page already closed is not the one that opened WifiItemPage: it only unsubscribes.
                if (!Navigation.ModalStack.Contains(Parent))
                {
                    MessagingCenter.Unsubscribe<WifiItemPage, string>(this, "WifiDone");
                    return;
                }
                // Reruns the whole flow with the code still held in Item, which the first run has
                // already stripped of "*" and uppercased.
                Save_Clicked(null, null);

            });
        }

        /// <summary>
        /// Kept between calls, so a rerun with a null sender uses the value from the last real
        /// click.
        /// </summary>
        bool ignorePing;

        async void Save_Clicked(object sender, EventArgs e)
        {

            // The constructor sets Id to "", so saving an untouched form stops here.
            if(Item.Id == "")
            {
                ShortAlert("Inserire il codice dispositivo.");
                return;
            }

            LongAlert("Attendere...");

            myStackMain.IsVisible = false;
            myStackLoading.IsVisible = true;

            // A "*" anywhere in the code skips the local ping requirement; it is detected before
            // being stripped on the next line, and kept for the rerun after "WifiDone" (no sender).
            if (sender != null) ignorePing = Item.Id.IndexOf("*") > -1;

            Item.Id = Item.Id.Replace("*", "").ToUpper();

            // The status reply is only passed on to statusCheck, which decides between the LAN
            // path and the Wi-Fi setup path.
            var p = await Webservice.GetStatus(Item.Id);

            

            string ip;

            if (await Webservice.statusCheck(p))
            {
                ip = await Webservice.GetLanIP(Item.Id);

                // A "*" in the code lets the flow continue even when the local ping fails.
                if (await Webservice.PingLocal(ip) || ignorePing)
                {
                   

                    var firmware = await Webservice.GetFirmware(Item.Id);

                    // Matching is case-insensitive through ToLower, so "SW1418" and "sw1418" both
                    // select the first case.
                    switch (firmware.ToLower())
                    {
                        case "sw1418":


                            var item4 = new ItemSW
                            {
                                Id = Item.Id,
                                Description = Item.Id,
                                SwType = "4",
                            };

                            item4.refresh();

                            // AddItem goes out while this page is still on the modal stack, and
                            // AddedItem after it has been popped. Each device case repeats this
                            // order.
                            MessagingCenter.Send(this, "AddItem", item4);
                            await Navigation.PopModalAsync();
                            MessagingCenter.Send(this, "AddedItem", item4);

                            ShortAlert("Dispositivo SW1418 aggiunto.");
                            break;


                        case "sw1218":


                            var item2 = new ItemSW
                            {
                                Id = Item.Id,
                                Description = Item.Id,
                                SwType = "2",
                            };

                            item2.refresh();

                            MessagingCenter.Send(this, "AddItem", item2);
                            await Navigation.PopModalAsync();
                            MessagingCenter.Send(this, "AddedItem", item2);

                            ShortAlert("Dispositivo SW1218 aggiunto.");
                            break;


                        case "sw1018":


                            var item = new ItemSW
                            {
                                Id = Item.Id,
                                Description = Item.Id,
                                SwType = "",
                            };

                            item.refresh();

                            MessagingCenter.Send(this, "AddItem", item);
                            await Navigation.PopModalAsync();
                            MessagingCenter.Send(this, "AddedItem", item);

                            ShortAlert("Dispositivo SW1018 aggiunto.");
                            break;





                        case "ta1018":


                            var taitem = new ItemTA
                            {
                                Id = Item.Id,
                                Description = Item.Id,

                            };

                            // This is the only case that calls reset instead of refresh on its new
                            // item.
                            taitem.reset();

                            MessagingCenter.Send(this, "AddItem", taitem);
                            await Navigation.PopModalAsync();
                            MessagingCenter.Send(this, "AddedItem", taitem);

                            ShortAlert("Dispositivo TA1018 aggiunto.");
                            break;


                        case "tm1018":


                            var tmitem = new ItemTM
                            {
                                Id = Item.Id,
                                Description = Item.Id

                            };

                            tmitem.refresh();

                            MessagingCenter.Send(this, "AddItem", tmitem);
                            await Navigation.PopModalAsync();
                            MessagingCenter.Send(this, "AddedItem", tmitem);

                            ShortAlert("Dispositivo TM1018 aggiunto.");
                            break;


                        case "tm1000":


                            var tmwitem = new ItemTM
                            {
                                Id = Item.Id,
                                Description = Item.Id,
                                SwType = "wifi"
                            };

                            tmwitem.refresh();

                            MessagingCenter.Send(this, "AddItem", tmwitem);
                            await Navigation.PopModalAsync();
                            MessagingCenter.Send(this, "AddedItem", tmwitem);

                            ShortAlert("Dispositivo TM1000WIFI aggiunto.");
                            break;

                        default:

                            // An unrecognised firmware string leaves the page open, and the form
                            // is shown again at the end.
                            await DisplayAlert("Errore", "Tipo dispositivo non riconosciuto.", "OK");
                            break;

                    }


                }
                else
                {
                   
                    // ip and hp fall back to "" so the message can still be built; with both empty
                    // it ends in "(#-0)".
                    if (ip == null) ip = "";

                    var hp = await Webservice.GetQuery("http://" + ip + "/");

                    if (hp == null) hp = "";
                    await DisplayAlert("Errore", "Per aggiungere il dispositivo, collegarsi alla stessa rete Wifi (#" + ip.Replace(".", "") + "-" + hp.Length.ToString() +
                        ").", "OK");
                    // From this failure on, the code field accepts at most seven characters.
                    myTextCodice.MaxLength = 7;
                }


            }
            else
            {


                var conn = DependencyService.Get<IWifiConnector>();
                // ip is reused here to hold a network name, built from a fixed prefix and the
                // code.
                ip = "BrimeRia" + Item.Id;
                bool isConnected = false;

               

                // The callback only sets the flag, which is read after the waits below.
                Action connectionComplete = async () =>
                {
                    isConnected = true;
                };



                LongAlert("Ricerca nuovo dispositivo...");
                conn.ConnectToWifi(ip, "", connectionComplete);

                // The page waits 5 seconds, and 5 more only if the callback has not fired yet, so
                // the search lasts at most about 10 seconds.
                await Task.Delay(5000);
                
                
                

                if(!isConnected) {
                    LongAlert("Ricerca nuovo dispositivo...");
                    await Task.Delay(5000); 
                }
                

                // CheckWifi is the fallback for a connection that succeeded without the callback
                // setting the flag in time.
                if ( isConnected || (conn.CheckWifi(ip)) )
                {
                    // WifiItemPage is expected to send "WifiDone", which calls Save_Clicked again
                    // through the constructor's subscription.
                    await Navigation.PushModalAsync(new NavigationPage(new WifiItemPage()));
                }
                else
                {
                    await DisplayAlert("Errore", "Dispositivo non rilevato.", "OK");
                    
                }

            }



            // Reached on every path except an early return, including the successful cases after
            // the page has already been popped.
            myStackMain.IsVisible = true;
            myStackLoading.IsVisible = false;


        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            // The WifiDone subscription stays in place; its handler removes it the next time it
            // finds this page off the modal stack.
            await Navigation.PopModalAsync();
        }




    }
}
