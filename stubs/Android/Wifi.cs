// Stand-in for Android's Wi-Fi and connectivity API (WifiManager, ConnectivityManager, network requests):
// a plain radio whose networks in range are the setting WIFI_NETWORKS (comma-separated SSIDs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Java.Util
{
    public class BitSet
    {
        readonly HashSet<int> bits = new HashSet<int>();

        public void Set(int index) => bits.Add(index);
    }
}

namespace Android.Net
{
    public enum TransportType { Cellular = 0, Wifi = 1 }

    public enum NetCapability { Internet = 12 }

    public class Network { }

    public abstract class NetworkSpecifier { }

    public class NetworkRequest
    {
        internal NetworkSpecifier Specifier { get; private set; }

        public class Builder
        {
            readonly NetworkRequest request = new NetworkRequest();

            /// <summary>
            /// Transport type and capabilities are ignored here; only the network specifier affects
            /// RequestNetwork, unlike Android, which matches requests against them.
            /// </summary>
            public Builder AddTransportType(TransportType transportType) => this;

            public Builder RemoveCapability(NetCapability capability) => this;

            public Builder SetNetworkSpecifier(NetworkSpecifier specifier)
            {
                request.Specifier = specifier;
                return this;
            }

            public NetworkRequest Build() => request;
        }
    }

    public class ConnectivityManager
    {
        readonly Dictionary<NetworkCallback, string> requests = new Dictionary<NetworkCallback, string>();

        public class NetworkCallback
        {
            public virtual void OnAvailable(Network network) { }

            public virtual void OnUnavailable() { }
        }

        /// <summary>Joins the requested network if it is in range, and calls back as Android does, off the UI thread.</summary>
        public void RequestNetwork(NetworkRequest request, NetworkCallback networkCallback)
        {
            var ssid = ((Wifi.WifiNetworkSpecifier)request.Specifier).Ssid;
            lock (requests)
            {
                if (Radio.InRange(ssid))
                {
                    requests[networkCallback] = Radio.Current;
                    Radio.Join(ssid);
                    Task.Run(() => networkCallback.OnAvailable(new Network()));
                }
                else
                {
                    Task.Run(() => networkCallback.OnUnavailable());
                }
            }
        }

        /// <summary>
        /// Always true and binds nothing here; unlike Android, traffic is never routed over the
        /// given network.
        /// </summary>
        public bool BindProcessToNetwork(Network network) => true;

        /// <summary>Releases the requested network: the radio returns to the network it had before.</summary>
        public void UnregisterNetworkCallback(NetworkCallback networkCallback)
        {
            lock (requests)
            {
                if (requests.TryGetValue(networkCallback, out var previous))
                {
                    requests.Remove(networkCallback);
                    Radio.Join(previous);
                }
            }
        }
    }

    static class Radio
    {
        static string current = InRangeNetworks().FirstOrDefault();

        internal static readonly Wifi.WifiManager WifiManager = new Wifi.WifiManager();
        internal static readonly ConnectivityManager ConnectivityManager = new ConnectivityManager();

        internal static string Current => current;

        static IEnumerable<string> InRangeNetworks() =>
            (Environment.GetEnvironmentVariable("WIFI_NETWORKS") ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "");

        internal static bool InRange(string ssid) => ssid != null && InRangeNetworks().Contains(ssid);

        internal static void Join(string ssid)
        {
            current = InRange(ssid) ? ssid : null;
            Launcher.Print("Wi-Fi: " + (current == null ? "disconnected" : "connected to " + current));
        }
    }
}

namespace Android.Net.Wifi
{
    public enum KeyManagementType { None = 0, WpaPsk = 1 }

    public class WifiNetworkSpecifier : NetworkSpecifier
    {
        internal string Ssid { get; private set; }

        public class Builder
        {
            readonly WifiNetworkSpecifier specifier = new WifiNetworkSpecifier();

            public Builder SetSsid(string ssid)
            {
                specifier.Ssid = ssid;
                return this;
            }

            /// <summary>
            /// The passphrase is ignored here, so any network in range is joined, whereas Android
            /// fails the request when the passphrase is wrong.
            /// </summary>
            public Builder SetWpa2Passphrase(string passphrase) => this;

            public WifiNetworkSpecifier Build() => specifier;
        }
    }

    public class WifiConfiguration
    {
        public string Ssid { get; set; }
        public int NetworkId { get; set; }
        public string PreSharedKey { get; set; }
        public Java.Util.BitSet AllowedKeyManagement { get; } = new Java.Util.BitSet();
    }

    public class WifiInfo
    {
        public string SSID { get; internal set; }
        public int Frequency { get; internal set; }
    }

    public class WifiManager
    {
        readonly List<WifiConfiguration> configured = new List<WifiConfiguration>();

        internal WifiManager()
        {
            if (Radio.Current != null)
                configured.Add(new WifiConfiguration { Ssid = "\"" + Radio.Current + "\"", NetworkId = 0 });
        }

        public bool IsWifiEnabled { get; private set; } = true;

        /// <summary>
        /// Always true here and the radio stays joined, whereas Android 10 and later refuses this
        /// change for ordinary apps and returns false.
        /// </summary>
        public bool SetWifiEnabled(bool enabled)
        {
            IsWifiEnabled = enabled;
            return true;
        }

        public WifiInfo ConnectionInfo => Radio.Current == null
            ? new WifiInfo { SSID = "<unknown ssid>", Frequency = -1 }
            : new WifiInfo { SSID = "\"" + Radio.Current + "\"", Frequency = 2437 };

        public IList<WifiConfiguration> ConfiguredNetworks => configured.ToList();

        public int AddNetwork(WifiConfiguration config)
        {
            config.NetworkId = configured.Count;
            configured.Add(config);
            return config.NetworkId;
        }

        public bool Disconnect()
        {
            Radio.Join(null);
            return true;
        }

        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            var ssid = configured.FirstOrDefault(c => c.NetworkId == netId)?.Ssid.Trim('"');
            if (!Radio.InRange(ssid)) return false;
            Radio.Join(ssid);
            return true;
        }
    }
}
