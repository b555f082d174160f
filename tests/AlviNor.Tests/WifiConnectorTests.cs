/*
 * Tests the Wifi connector for two Android SDK levels, chosen through the ANDROID_SDK_INT
 * environment variable. It joins a network in range and then returns to the previous one. It also
 * checks that a network out of range is not joined.
 */
using System;
using System.Linq;
using System.Threading;
using Android.Net.Wifi;
using AlviNor.Services;
using Xamarin.Forms;
using Xunit;

namespace AlviNor.Tests
{
    [Collection("App")]
    public class WifiConnectorTests
    {
        [Theory]
        [InlineData("29")]
        [InlineData("28")]
        public void ConnectorJoinsANetworkInRangeOnlyAndReturnsToThePreviousOne(string sdk)
        {
            // The SDK level is chosen for this run only, and the finally block clears it again.
            Environment.SetEnvironmentVariable("ANDROID_SDK_INT", sdk);
            try
            {
                var connector = DependencyService.Get<IWifiConnector>();
                var available = new ManualResetEventSlim();
                connector.ConnectToWifi("BrimeRiaSU01", "", available.Set);
                // Only at level 29 is the availability callback awaited, for up to five seconds.
                if (sdk == "29") Assert.True(available.Wait(5000));
                // Wherever the callback was or was not awaited, the connector must report the new
                // network as joined, and after DisconnectWifi the previous one.
                Assert.True(connector.CheckWifi("BrimeRiaSU01"));
                connector.DisconnectWifi();
                Assert.True(connector.CheckWifi("Casa"));

                connector.ConnectToWifi("Casa", "segreta", available.Set);
                var wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService);
                // At level 28 the last configured network must store the passphrase wrapped in
                // double quotes.
                if (sdk == "28") Assert.Equal("\"segreta\"", wifiManager.ConfiguredNetworks.Last().PreSharedKey);

                // This time the callback is Reset. After a 200 ms pause the network must not be
                // joined, and disconnecting must still return to the previous network.
                connector.ConnectToWifi("BrimeRiaZZ99", "", available.Reset);
                Thread.Sleep(200);
                Assert.False(connector.CheckWifi("BrimeRiaZZ99"));
                connector.DisconnectWifi();
                Assert.True(connector.CheckWifi("Casa"));
            }
            finally
            {
                // The override is cleared even after a failed assert, so later tests in the
                // collection do not inherit it.
                Environment.SetEnvironmentVariable("ANDROID_SDK_INT", null);
            }
        }
    }
}
