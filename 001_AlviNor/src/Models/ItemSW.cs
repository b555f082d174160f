/*
 * Holds the display state of a switch item with a main output and up to three extra outputs, each
 * shown as an icon file name plus a color. FromStatus reads the out0–out3 flags and the timer
 * value from a status string through statusParam, then calls refresh, which sets which extra
 * outputs are visible from SwType and picks each icon and color. changing shows the loading icon
 * everywhere, clears lastStatus and pushes freezeTo three seconds ahead. offline marks the item
 * Offline and shows the offline icons, leaving the flags and visibility as they are.
 */
using System;

namespace AlviNor.Models
{
    public class ItemSW : ItemsBase
    {
        /// <summary>
        /// Read only by refresh: "2" shows extra output 1, "4" shows extra outputs 1 to 3, and any
        /// other value, including the empty default, hides all three.
        /// </summary>
        public string SwType { get; set; } = "";

        private const string IconLoading = "icon_sw_loading.png";

        private const string IconOffline = "icon_sw_offline.png";

        private const string IconClick = "icon_sw_click.png";

        private const string IconOn = "icon_sw_on.png";

        private const string IconOff = "icon_sw_off.png";

        /// <summary>
        /// State of out0. When no timer is running, true shows IconOn in ColorPrimary and false
        /// shows IconOff in ColorAccent; outputs 1 to 3 follow the same rule.
        /// </summary>
        public bool statusOut { get; set; } = default;

        /// <summary>
        /// Icon file name for the main output. It keeps the loading icon until refresh or offline
        /// first runs.
        /// </summary>
        public string Command { get; set; } = IconLoading;

        public string Command_Color { get; set; } = ColorLoading;

        public string Command1 { get; set; } = IconLoading;

        public string Command1_Color { get; set; } = ColorLoading;
        public bool Command1_Visible { get; set; } = true;

        /// <summary>
        /// Computed on every read as the negation of Command1_Visible, so it changes whenever that
        /// flag changes.
        /// </summary>
        public bool Command1_NotVisible
        {
            get { return !Command1_Visible; }
        }
        public bool statusOut1 { get; set; } = default;

        public string Command2 { get; set; } = IconLoading;

        public string Command2_Color { get; set; } = ColorLoading;
        public bool Command2_Visible { get; set; } = true;

        public bool Command2_NotVisible
        {
            get { return !Command2_Visible; }
        }
        public bool statusOut2 { get; set; } = default;

        public string Command3 { get; set; } = IconLoading;

        public string Command3_Color { get; set; } = ColorLoading;
        public bool Command3_Visible { get; set; } = true;

        public bool Command3_NotVisible
        {
            get { return !Command3_Visible; }
        }
        public bool statusOut3 { get; set; } = default;

        /// <summary>
        /// Parsed from the "timer" parameter. Any value above zero makes refresh show the click
        /// icon on every output, whatever the output flags say.
        /// </summary>
        public int statusTimer { get; set; } = default;

        /// <summary>
        /// Visibility and the status flags are left as they are; only the icons, the colors,
        /// lastStatus and freezeTo change.
        /// </summary>
        public void changing()
        {
            this.Command = IconLoading;
            this.Command_Color = ColorLoading;

            this.Command1 = IconLoading;
            this.Command1_Color = ColorLoading;

            this.Command2 = IconLoading;
            this.Command2_Color = ColorLoading;

            this.Command3 = IconLoading;
            this.Command3_Color = ColorLoading;

            lastStatus = null;

            // freezeTo is stored as local-time ticks (DateTime.Now). Three seconds is 30,000,000
            // ticks, because one tick is 100 ns.
            DateTime t = DateTime.Now;
            t = t.AddSeconds(3);
            this.freezeTo = t.Ticks;
        }

        /// <summary>
        /// Colors fall back to ColorLoading while the icons show offline.
        /// </summary>
        public void offline()
        {
            this.Offline = true;

            this.Command = IconOffline;
            this.Command_Color = ColorLoading;

            this.Command1 = IconOffline;
            this.Command1_Color = ColorLoading;

            this.Command2 = IconOffline;
            this.Command2_Color = ColorLoading;

            this.Command3 = IconOffline;
            this.Command3_Color = ColorLoading;
        }

        public void refresh()
        {
            this.Offline = false;

            // All three flags are cleared before the switch, so changing SwType from "4" to "2"
            // hides outputs 2 and 3 again.
            Command1_Visible = false;
            Command2_Visible = false;
            Command3_Visible = false;

            switch (this.SwType)
            {
            case "2":
                Command1_Visible = true;
                break;

            case "4":
                Command1_Visible = true;
                Command2_Visible = true;
                Command3_Visible = true;
                break;
            }

            // The timer check wins over the output flags, and it also sets the icons of outputs
            // that are hidden.
            if (statusTimer > 0)
			{
                this.Command = IconClick;
                this.Command_Color = ColorPrimary;

                this.Command1 = IconClick;
                this.Command1_Color = ColorPrimary;

                this.Command2 = IconClick;
                this.Command2_Color = ColorPrimary;

                this.Command3 = IconClick;
                this.Command3_Color = ColorPrimary;
            }
			else
			{
                // Example: out0=1, out1=0, timer=0 with SwType "2" gives Command IconOn in primary
                // and Command1 IconOff in accent. Outputs 2 and 3 are still computed but stay
                // hidden.
                if (statusOut)
                {
                    this.Command = IconOn;
                    this.Command_Color = ColorPrimary;
                }
                else
                {
                    this.Command = IconOff;
                    this.Command_Color = ColorAccent;
                }

                if (statusOut1)
                {
                    this.Command1 = IconOn;
                    this.Command1_Color = ColorPrimary;
                }
                else
                {
                    this.Command1 = IconOff;
                    this.Command1_Color = ColorAccent;
                }

                if (statusOut2)
                {
                    this.Command2 = IconOn;
                    this.Command2_Color = ColorPrimary;
                }
                else
                {
                    this.Command2 = IconOff;
                    this.Command2_Color = ColorAccent;
                }

                if (statusOut3)
                {
                    this.Command3 = IconOn;
                    this.Command3_Color = ColorPrimary;
                }
                else
                {
                    this.Command3 = IconOff;
                    this.Command3_Color = ColorAccent;
                }
            }
        }
        /// <summary>
        /// A flag is true only when its parameter is exactly "1". If the timer value is not an
        /// integer, int.Parse throws after the four flags are set but before refresh runs. When the
        /// method returns, it returns true.
        /// </summary>
        public bool FromStatus(string status)
        {
            this.statusOut = (statusParam(status, "out0") == "1");
            this.statusOut1 = (statusParam(status, "out1") == "1");
            this.statusOut2 = (statusParam(status, "out2") == "1");
            this.statusOut3 = (statusParam(status, "out3") == "1");

            this.statusTimer = int.Parse(statusParam(status, "timer"));

            refresh();

            return true;
        }
    }
}
