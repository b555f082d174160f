// Stand-in for Xamarin.Essentials' VersionTracking and Browser (the served netstandard build throws for both):
// the version is the started app's assembly version, and an address is handed to the platform to open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentVersion { get; private set; }

        public static void Track()
        {
            var app = Xamarin.Forms.Application.Current;
            CurrentVersion = app?.GetType().Assembly.GetName().Version?.ToString();
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Xamarin.Forms.Device.OpenUri(new Uri(uri));
            return Task.CompletedTask;
        }
    }
}
