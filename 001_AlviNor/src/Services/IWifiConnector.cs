/*
 * Contract for joining a network by SSID and password with a callback, disconnecting, and checking
 * an SSID.
 */
using System;

namespace AlviNor.Services
{
    public interface IWifiConnector
    {
        void ConnectToWifi(string ssid, string password, Action availableAction);

        void DisconnectWifi();

        bool CheckWifi(string ssid);
    }
}
