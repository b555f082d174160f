/*
 * Base class for the app's view models. It gives each model the data stores, the web service and a
 * short toast, all looked up through Xamarin.Forms DependencyService. It also implements change
 * notification for bindings: properties write their backing field through SetProperty, which
 * raises PropertyChanged only on a real change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AlviNor.Services;
using Xamarin.Forms;

namespace AlviNor.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public MockDataSWStore DataSWStore => DependencyService.Get<MockDataSWStore>();
        public MockDataTAStore DataTAStore => DependencyService.Get<MockDataTAStore>();
        public MockDataTMStore DataTMStore => DependencyService.Get<MockDataTMStore>();
        public WebserviceClass Webservice => DependencyService.Get<WebserviceClass>();

        public void ShortAlert(string message)
        {
            DependencyService.Get<IToast>().ShortAlert(message);
        }

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        protected void SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            // Equals(object, object) compares strings and boxed values by value, so setting IsBusy
            // to true twice raises PropertyChanged only once and bound views are not refreshed for
            // nothing.
            if (Equals(backingStore, value))
                return;
            backingStore = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
