/*
 * Connects the device to a named Wi-Fi network and later releases it, using one of two Android
 * mechanisms depending on the OS version. Below Android 10 (Q) it writes a WifiConfiguration
 * through WifiManager and enables it, remembering the previously connected SSID so DisconnectWifi
 * can switch back. From Q on it requests a Wi-Fi network through ConnectivityManager and binds the
 * whole process to it once it is available. availableAction runs only on that newer path.
 * DisconnectWifi does nothing until ConnectToWifi has set the fields it reads.
 */
using System;
using Android.Net.Wifi;
using AlviNor.Services;
using Android.App;
using Android.Content;
using System.Linq;
using Android.Net;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(AlviNor.Droid.WifiConnectorAndroid))]
namespace AlviNor.Droid
{
    class WifiConnectorAndroid : IWifiConnector
    {
        public ConnectivityManager _connectivityManager;
        NetworkCallback _networkCallback;

        string _lastSsid;
        public void ConnectToWifi(string ssid, string password, Action availableAction)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                var wifiManager = Android.App.Application.Context.GetSystemService(Context.WifiService) as WifiManager;

                // Stores the current network's SSID in lowercase, as WifiManager reports it, so
                // DisconnectWifi can find that network again with a case-insensitive match.
                _lastSsid = wifiManager.ConnectionInfo.SSID.ToLower();

                if (!wifiManager.IsWifiEnabled)
                {
                    wifiManager.SetWifiEnabled(true);
                }

                // WifiConfiguration expects plain-text SSIDs and keys wrapped in double quotes, so
                // an ssid of Lab becomes "Lab" with the quotes included.
                var formattedSsid = "\"" + ssid + "\"";
                var formattedPassword = "\"" + password + "\"";
                var wifiConfig = new WifiConfiguration()
                {
                    Ssid = formattedSsid
                };

                // An empty password sets up an open network; any other is applied as the WPA key.
                if (string.IsNullOrEmpty(password))
                {
                    wifiConfig.AllowedKeyManagement.Set((int)KeyManagementType.None);
                }
                else
                {
                    wifiConfig.PreSharedKey = formattedPassword;
                }

                wifiManager.AddNetwork(wifiConfig);

                // Finds the saved entry by its quoted SSID to get a NetworkId. If no entry
                // matches, it logs and returns before disconnecting, so the current connection
                // stays up.
                var scannedNetwork = wifiManager.ConfiguredNetworks.FirstOrDefault(n => n.Ssid == formattedSsid);

                if (scannedNetwork == null)
                {
                    Console.WriteLine("Cannot connect to network: " + ssid);
                    return;
                }
                wifiManager.Disconnect();
                // The true argument disables the other saved networks, so the device moves to this
                // one instead of reconnecting to the previous one.
                wifiManager.EnableNetwork(scannedNetwork.NetworkId, true);
            }
            else
            {

                _connectivityManager = Android.App.Application.Context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
                // The callback and manager are kept in fields so DisconnectWifi can unbind and
                // unregister this same instance.
                _networkCallback = new NetworkCallback(_connectivityManager)
                {
                    NetworkAvailable = (network) =>
                    {
                        availableAction();
                    },
                    NetworkUnavailable = () =>
                    {

                    }
                };

                var specifier = new WifiNetworkSpecifier.Builder()
                                                    .SetSsid(ssid)
                                                    .SetWpa2Passphrase(password)
                                                    .Build();
                var request = new NetworkRequest.Builder()
                                                .AddTransportType(TransportType.Wifi)
                                                .RemoveCapability(NetCapability.Internet)
                                                .SetNetworkSpecifier(specifier)
                                                .Build();
                _connectivityManager.RequestNetwork(request, _networkCallback);
            }
        }

        public void DisconnectWifi()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                if (_lastSsid == null) return;
                var wifiManager = Android.App.Application.Context.GetSystemService(Context.WifiService) as WifiManager;

                // Both sides are lowercased, so an entry saved as "Home" matches a remembered
                // "home". Enabling it with true disables the other saved networks.
                var scannedNetwork = wifiManager.ConfiguredNetworks.FirstOrDefault(n => n.Ssid.ToLower() == _lastSsid.ToLower());

                if (scannedNetwork == null) return;
                wifiManager.EnableNetwork(scannedNetwork.NetworkId, true);
            }
            else
            {
                if (_networkCallback == null || _connectivityManager == null) return;
                // Unbinding before unregistering returns the process's traffic to the default
                // network.
                _connectivityManager.BindProcessToNetwork(null);
                _connectivityManager.UnregisterNetworkCallback(_networkCallback);
            }
        }

        public bool CheckWifi(string ssid)
        {
            var wifiManager = Android.App.Application.Context.GetSystemService(Context.WifiService) as WifiManager;

            if (wifiManager != null)
            {
                var formattedSsid = "\"" + ssid + "\"";

                // ConnectionInfo.SSID includes quotes, so ssid is quoted before the
                // case-insensitive compare, and "Lab" matches a reported "lab" in quotes. A
                // frequency above zero requires an active link.
                return formattedSsid.ToLower() == wifiManager.ConnectionInfo.SSID.ToLower()
                            && wifiManager.ConnectionInfo.Frequency > 0;
            }

            return false;
        }

        /// <summary>
        /// Forwards ConnectivityManager availability events to settable delegates. Either delegate
        /// may be left null.
        /// </summary>
        class NetworkCallback : ConnectivityManager.NetworkCallback
        {
            ConnectivityManager _conn;
            public Action<Network> NetworkAvailable { get; set; }
            public Action NetworkUnavailable { get; set; }

            public NetworkCallback(ConnectivityManager connectivityManager)
                : base()
            {
                _conn = connectivityManager;
            }

            public override void OnAvailable(Network network)
            {
                base.OnAvailable(network);

                // The process is bound before the caller is notified, so connections the caller
                // opens in NetworkAvailable use this network.
                _conn.BindProcessToNetwork(network);

                NetworkAvailable?.Invoke(network);
            }

            public override void OnUnavailable()
            {
                base.OnUnavailable();

                NetworkUnavailable?.Invoke();
            }
        }
    }
}
