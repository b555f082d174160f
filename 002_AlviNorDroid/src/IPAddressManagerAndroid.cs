/*
 * Gives shared code, through DependencyService as IIPAddressManager, the device's IPv4 address
 * found by resolving its own host name.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AlviNor.Services;

[assembly: Xamarin.Forms.Dependency(typeof(AlviNor.Droid.IPAddressManagerAndroid))]
namespace AlviNor.Droid
{
    class IPAddressManagerAndroid : IIPAddressManager
    {
        public string GetIPAddress()
        {
            // The first IPv4 address of this device's host name.
            var address = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            // Null when the host name resolves to no IPv4 address.
            return address?.ToString();
        }
    }
}
