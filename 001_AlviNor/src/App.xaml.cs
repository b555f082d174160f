/*
 * Sets up the app's service registrations and shell, then on start subscribes to Firebase push
 * topics and clears the cached status of every TA item. Topics are "general" plus one per TA item,
 * each named "wiselco" followed by the lowercased item id. A push that is received with a "title",
 * or opened with type "alarm", runs SelectTA on the main thread. SelectTA updates the TA items
 * whose id matches the push, marks them for refresh, and tells the AppShell to select TA.
 */
using System;
using Plugin.FirebasePushNotification;

using Xamarin.Forms;

using AlviNor.Services;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace AlviNor
{
    public partial class App : Application
    {
		/// <summary>
		/// Set true by OnStart and OnResume and false by OnSleep; nothing in this class reads it.
		/// </summary>
		public static bool IsInForeground
		{
			get; set;
		}

		public void ShortAlert(string message)
        {
			Xamarin.Forms.DependencyService.Get<IToast>().ShortAlert(message);
		}

        /// <summary>
        /// Resolved on every access, so it only works after the constructor has registered
        /// MockDataTAStore.
        /// </summary>
        public MockDataTAStore DataTAStore => Xamarin.Forms.DependencyService.Get<MockDataTAStore>();

        public App()
        {
            InitializeComponent();

            // These registrations come before anything resolves a service, including the
            // DataTAStore and loadTopics lookups.
            Xamarin.Forms.DependencyService.Register<MockDataSWStore>();
            Xamarin.Forms.DependencyService.Register<MockDataTAStore>();
            Xamarin.Forms.DependencyService.Register<MockDataTMStore>();
            Xamarin.Forms.DependencyService.Register<WebserviceClass>();
            Xamarin.Forms.DependencyService.Register<IWifiConnector>();

            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
			App.IsInForeground = true;
			CrossFirebasePushNotification.Current.Subscribe("general");
            // This is async void and is not awaited, so the handlers below are attached before the
            // topic subscriptions finish.
            loadTopics();


			//1. Token (asynchronously) refreshed
			CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
			{
			};


            //3. Notification received
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
			{
				// Only the check and the dispatch are covered; the main-thread lambda runs later,
				// outside this try.
				try
				{
					if (p.Data.ContainsKey("title"))
                    {
						Device.BeginInvokeOnMainThread(() =>
						{
							ShortAlert(p.Data["title"].ToString());
							// SelectTA is not awaited.
							SelectTA(p.Data);
							
						});
					
					}
				}
				catch (Exception ex)
				{

				}
			};

			//4. Notification opened
			CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
			{
				try
				{
                    // A push opened without type "alarm" gets no toast and changes no item.
                    if (p.Data["wiselco.type"] != null)
                    {//alarm
						if (p.Data["wiselco.type"].ToString() == "alarm")
                        {
							Device.BeginInvokeOnMainThread(() =>
							{
								SelectTA(p.Data);								
							});
						}
                    }
				}
				catch (Exception ex)
				{

				}
			};

			//5. Notification action tapped
			CrossFirebasePushNotification.Current.OnNotificationAction += (s, p) =>
			{
				System.Diagnostics.Debug.WriteLine("Action");
			};

			//6. Notification dismissed
			CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
			{
				System.Diagnostics.Debug.WriteLine("Dismissed");
			};

			// Also async void, so it can overlap with loadTopics and with a SelectTA started by an
			// early push.
			ResetTA();
		}
        protected async void loadTopics()
        {
            foreach (Models.ItemTA ta in await Xamarin.Forms.DependencyService.Get<MockDataTAStore>().GetItemsAsync(true))
            {
				CrossFirebasePushNotification.Current.Subscribe("wiselco"+ta.Id.ToLower());
            }
        }
        /// <summary>
        /// The cast below requires MainPage to still be the AppShell that the constructor set.
        /// </summary>
        async Task SelectTA(System.Collections.Generic.IDictionary<string, object> data)
        {
            foreach (Models.ItemTA ta in await DataTAStore.GetItemsAsync(true))
            {
                // Push ids carry the same prefix as the topic names, so lowercasing and removing
                // "wiselco" gives the bare device id. For example, "WiselcoAB12" becomes "ab12",
                // which matches Id "AB12". A push without "wiselco.id" updates no alarm.
                if (data.ContainsKey("wiselco.id") && data["wiselco.id"].ToString().ToLower().Replace("wiselco", "") == ta.Id.ToLower()) {
                    // "wiselco.status" is read only when the id matches. Its item is then left
                    // stale, the same way ResetTA leaves every item.
                    ta.FromStatus(data["wiselco.status"].ToString());
                    ta.lastStatus = null;
                    ta.needRefresh = true;
                    DataTAStore.UpdateItemAsync(ta);
                }
            }
            AppShell mainPage = (AppShell)MainPage;
            mainPage.SelectTA();
        }
		protected override void OnSleep()
        {
			App.IsInForeground = false;
		}
		/// <summary>
		/// Runs on each start, so no item keeps its lastStatus from a previous run.
		/// </summary>
		private async void ResetTA()
        {
			foreach (Models.ItemTA ta in await DataTAStore.GetItemsAsync(true))
			{
				ta.lastStatus = null;
				ta.needRefresh = true;
				DataTAStore.UpdateItemAsync(ta);
			}
		}

		protected override void OnResume()
        {
			App.IsInForeground = true;
		}
	}
}
