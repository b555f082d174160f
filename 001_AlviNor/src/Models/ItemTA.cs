/*
 * Watches four alarm channels plus a fifth input by comparing each input from the status string
 * with a configured expected value. FromStatus reads in0–in4 into statusOut0–statusOut4 and calls
 * refresh. refresh counts a channel as ok when its input equals its configOut value, or whenever
 * input 4 differs from configOut4, and as an alarm otherwise. The alarm icon latches: refresh
 * rewrites only an icon that is currently ok or offline. reset clears the alarms by copying the
 * configuration into the status flags. offline switches the icons to offline, which lets the next
 * refresh evaluate them again.
 */
namespace AlviNor.Models
{
    public class ItemTA : ItemsBase
    {
        private const string IconLoading = "icon_ta_loading.png";

        private const string IconOffline = "icon_ta_offline.png";

        private const string IconOk = "icon_ta_ok.png";

        private const string IconAlarm = "icon_ta_alarm.png";

        /// <summary>
        /// Expected value of each input. configOut4 starts true while the other four start false.
        /// </summary>
        public bool configOut0 { get; set; } = default;
        public bool configOut1 { get; set; } = default;
        public bool configOut2 { get; set; } = default;
        public bool configOut3 { get; set; } = default;
        public bool configOut4 { get; set; } = true;

        /// <summary>
        /// Labels default to "CH1" to "CH4"; no method shown here changes them.
        /// </summary>
        public string CH1_Description { get; set; } = "CH1";
        public string CH1 { get; set; } = IconLoading;

        public string CH2_Description { get; set; } = "CH2";
        public string CH2 { get; set; } = IconLoading;

        public string CH3_Description { get; set; } = "CH3";
        public string CH3 { get; set; } = IconLoading;

        public string CH4_Description { get; set; } = "CH4";
        public string CH4 { get; set; } = IconLoading;

        /// <summary>
        /// The status flags all start true. With the default configuration, channels 1 to 4
        /// therefore count as alarms until real status arrives, because true differs from false
        /// while input 4 matches its true default.
        /// </summary>
        public bool statusOut0 { get; set; } = true;
        public bool statusOut1 { get; set; } = true;
        public bool statusOut2 { get; set; } = true;
        public bool statusOut3 { get; set; } = true;
        public bool statusOut4 { get; set; } = true;

        public string CH1_Color { get; set; } = ColorLoading;

        public string CH2_Color { get; set; } = ColorLoading;

        public string CH3_Color { get; set; } = ColorLoading;

        public string CH4_Color { get; set; } = ColorLoading;

        public bool CH1_Visible { get; set; } = true;

        public bool CH1_NotVisible
        {
            get { return !CH1_Visible; }
        }

        public bool CH2_Visible { get; set; } = true;

        public bool CH2_NotVisible
        {
            get { return !CH2_Visible; }
        }

        public bool CH3_Visible { get; set; } = true;

        public bool CH3_NotVisible
        {
            get { return !CH3_Visible; }
        }

        public bool CH4_Visible { get; set; } = true;

        public bool CH4_NotVisible
        {
            get { return !CH4_Visible; }
        }

        /// <summary>
        /// Shows the configured value itself: ColorPrimary when the matching configOut is true and
        /// ColorLoading when it is false. ConfigCH5_Color reflects configOut4.
        /// </summary>
        public string ConfigCH1_Color { get; set; } = ColorLoading;

        public string ConfigCH2_Color { get; set; } = ColorLoading;

        public string ConfigCH3_Color { get; set; } = ColorLoading;

        public string ConfigCH4_Color { get; set; } = ColorLoading;

        public string ConfigCH5_Color { get; set; } = ColorLoading;

        /// <summary>
        /// Only the icons and colors change here. The offline icon is one of the two icons refresh
        /// will overwrite, so the channels recover on the next status.
        /// </summary>
        public void offline()
        {
            this.Offline = true;

            this.CH1 = IconOffline;
            this.CH2 = IconOffline;
            this.CH3 = IconOffline;
            this.CH4 = IconOffline;

            this.CH1_Color = ColorLoading;
            this.CH2_Color = ColorLoading;
            this.CH3_Color = ColorLoading;
            this.CH4_Color = ColorLoading;
        }

        /// <summary>
        /// Once the status flags equal the configuration, every channel passes, so refresh leaves
        /// all four icons at IconOk and sets every color to ColorPrimary.
        /// </summary>
        public void reset()
        {
            this.statusOut0 = this.configOut0;
            this.statusOut1 = this.configOut1;
            this.statusOut2 = this.configOut2;
            this.statusOut3 = this.configOut3;
            this.statusOut4 = this.configOut4;

            this.CH1 = IconOk;
            this.CH2 = IconOk;
            this.CH3 = IconOk;
            this.CH4 = IconOk;

            this.refresh();
        }

        public void refresh()
        {
            this.Offline = false;

            // An icon at IconAlarm, or still at the initial IconLoading, is left alone. So the
            // first ok/alarm icon appears only after reset or offline has run.
            if (CH1 == IconOk || CH1 == IconOffline)
            {
                // Example: configOut0 false, in0=1 and in4 equal to configOut4 give IconAlarm. If
                // in4 differs from configOut4, every channel is ok whatever its own input is.
                CH1 = this.statusOut0 == this.configOut0 || this.statusOut4 != this.configOut4 ? IconOk : IconAlarm;
            }

            if (CH2 == IconOk || CH2 == IconOffline)
            {
                CH2 = this.statusOut1 == this.configOut1 || this.statusOut4 != this.configOut4 ? IconOk : IconAlarm;
            }

            if (CH3 == IconOk || CH3 == IconOffline)
            {
                CH3 = this.statusOut2 == this.configOut2 || this.statusOut4 != this.configOut4 ? IconOk : IconAlarm;
            }

            if (CH4 == IconOk || CH4 == IconOffline)
            {
                CH4 = this.statusOut3 == this.configOut3 || this.statusOut4 != this.configOut4 ? IconOk : IconAlarm;
            }

            // Colors are not latched. They are recomputed from the current inputs on every
            // refresh, so a color can return to primary while its icon still shows the alarm.
            this.CH1_Color = this.statusOut0 == this.configOut0 || this.statusOut4 != this.configOut4 ? ColorPrimary : ColorWarning;
            this.CH2_Color = this.statusOut1 == this.configOut1 || this.statusOut4 != this.configOut4 ? ColorPrimary : ColorWarning;
            this.CH3_Color = this.statusOut2 == this.configOut2 || this.statusOut4 != this.configOut4 ? ColorPrimary : ColorWarning;
            this.CH4_Color = this.statusOut3 == this.configOut3 || this.statusOut4 != this.configOut4 ? ColorPrimary : ColorWarning;

            this.ConfigCH1_Color = this.configOut0 ? ColorPrimary : ColorLoading;
            this.ConfigCH2_Color = this.configOut1 ? ColorPrimary : ColorLoading;
            this.ConfigCH3_Color = this.configOut2 ? ColorPrimary : ColorLoading;
            this.ConfigCH4_Color = this.configOut3 ? ColorPrimary : ColorLoading;
            this.ConfigCH5_Color = this.configOut4 ? ColorPrimary : ColorLoading;
        }

        /// <summary>
        /// Inputs come from the "in0" to "in4" parameters, and only the exact value "1" counts as
        /// true. The method always returns true.
        /// </summary>
        public bool FromStatus(string status)
        {
            this.statusOut0 = (statusParam(status, "in0") == "1");
            this.statusOut1 = (statusParam(status, "in1") == "1");
            this.statusOut2 = (statusParam(status, "in2") == "1");
            this.statusOut3 = (statusParam(status, "in3") == "1");
            this.statusOut4 = (statusParam(status, "in4") == "1");

            refresh();

            return true;
        }
    }
}
