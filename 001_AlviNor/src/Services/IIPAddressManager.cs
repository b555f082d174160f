/*
 * Contract for returning the device's IP address as a string.
 */
namespace AlviNor.Services
{
    public interface IIPAddressManager
    {
        string GetIPAddress();
    }
}
