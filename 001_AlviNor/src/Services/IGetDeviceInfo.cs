/*
 * Contract for supplying a device identifier as a string.
 */
namespace AlviNor.Services
{
    public interface IGetDeviceInfo
    {
        string GetDeviceID();
    }
}
