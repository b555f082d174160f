/*
 * Holds open and close command icons and their colors for an item. The content of the status
 * string is never read. changing shows loading, clears lastStatus and sets freezeTo three seconds
 * ahead in local-time ticks. offline shows the offline icons. refresh, and FromStatus through it,
 * always show the same open and close icons in ColorPrimary.
 */
using System;

namespace AlviNor.Models
{
    public class ItemTM : ItemsBase
    {
        public string SwType { get; set; } = "";

        private const string IconLoading = "icon_tm_loading.png";

        private const string IconOffline = "icon_tm_offline.png";

        private const string IconOpen = "icon_tm_open.png";

        private const string IconClose = "icon_tm_close.png";

        public string CommandOn { get; set; } = IconLoading;

        public string CommandOff { get; set; } = IconLoading;

        public string CommandOn_Color { get; set; } = ColorLoading;

        public string CommandOff_Color { get; set; } = ColorLoading;

        public void changing()
        {
            this.CommandOn = IconLoading;
            this.CommandOff = IconLoading;

            this.CommandOn_Color = ColorLoading;
            this.CommandOff_Color = ColorLoading;

            lastStatus = null;

            DateTime t = DateTime.Now;
            t = t.AddSeconds(3);
            this.freezeTo = t.Ticks;
        }

        public void offline()
        {
            this.Offline = true;

            this.CommandOn = IconOffline;
            this.CommandOff = IconOffline;

            this.CommandOn_Color = ColorLoading;
            this.CommandOff_Color = ColorLoading;
        }

        public void refresh()
        {
            this.Offline = false;

            this.CommandOn = IconOpen;
            this.CommandOff = IconClose;

            this.CommandOn_Color = ColorPrimary;
            this.CommandOff_Color = ColorPrimary;
        }

        /// <summary>
        /// The status argument is ignored, so every call gives the same icons and returns true.
        /// </summary>
        public bool FromStatus(string status)
        {
            refresh();

            return true;
        }
    }
}
