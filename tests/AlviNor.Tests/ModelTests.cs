/*
 * Unit tests of how the models read "key=value|..." status strings into icons, colours and
 * visibility, with no app running. ItemTA maps in0 to in3 onto CH1 to CH4, and in4 decides whether
 * any channel can be in alarm. ItemSW maps out0 to out3 onto Command to Command3, and timer
 * switches them to click icons. ItemsBase covers the status parser and the Wi-Fi signal bands.
 */
using System;
using AlviNor.Models;
using Xunit;

namespace AlviNor.Tests
{
    public class ItemTATests
    {
        /// <summary>
        /// reset comes first so every channel starts ok before the status is applied.
        /// </summary>
        static ItemTA Alarm(string status)
        {
            var alarm = new ItemTA { Id = "TA01" };
            alarm.reset();
            alarm.FromStatus(status);
            return alarm;
        }

        [Fact]
        public void ChannelIsInAlarmWhenItsInputLeavesItsLevelWhileIn4Matches()
        {
            // With in4=1, in0=1 puts CH1 in alarm, while in3=2 still leaves CH4 ok, so only the
            // value 1 counts as an alarm here.
            var alarm = Alarm("in0=1|in1=0|in2=0|in3=2|in4=1");
            Assert.Equal("icon_ta_alarm.png", alarm.CH1);
            Assert.Equal(ItemsBase.ColorWarning, alarm.CH1_Color);
            Assert.Equal("icon_ta_ok.png", alarm.CH2);
            Assert.Equal("icon_ta_ok.png", alarm.CH4);
            Assert.Equal(ItemsBase.ColorPrimary, alarm.ConfigCH5_Color);
            Assert.Equal(ItemsBase.ColorLoading, alarm.ConfigCH1_Color);
        }

        [Fact]
        public void In4OffItsLevelTurnsEveryChannelOk()
        {
            // in4=0 keeps every channel ok even though in0 to in3 are all 1.
            var alarm = Alarm("in0=1|in1=1|in2=1|in3=1|in4=0");
            Assert.Equal("icon_ta_ok.png", alarm.CH1);
            Assert.Equal("icon_ta_ok.png", alarm.CH4);
            Assert.Equal(ItemsBase.ColorPrimary, alarm.CH1_Color);
        }

        [Fact]
        public void AlarmIconStaysUntilReset()
        {
            // When in0 falls back to 0, the alarm icon stays but the colour returns to primary.
            // Only reset brings back the ok icon and clears statusOut0.
            var alarm = Alarm("in0=1|in4=1");
            alarm.FromStatus("in0=0|in4=1");
            Assert.Equal("icon_ta_alarm.png", alarm.CH1);
            Assert.Equal(ItemsBase.ColorPrimary, alarm.CH1_Color);
            alarm.FromStatus("in0=1|in4=1");
            alarm.reset();
            Assert.Equal("icon_ta_ok.png", alarm.CH1);
            Assert.False(alarm.statusOut0);
        }

        [Fact]
        public void OfflineIconsAreRecalculatedOnRefresh()
        {
            // offline sets the offline icon, and the next FromStatus clears it and works out the
            // icons again: in2=1 with in4=1 gives CH3 the alarm icon.
            var alarm = Alarm("in4=1");
            alarm.offline();
            Assert.True(alarm.Offline);
            Assert.Equal("icon_ta_offline.png", alarm.CH3);
            alarm.FromStatus("in2=1|in4=1");
            Assert.False(alarm.Offline);
            Assert.Equal("icon_ta_alarm.png", alarm.CH3);
        }
    }

    public class ItemSWTests
    {
        [Fact]
        public void OutputsFollowTheStatusAndOnlyOneMeansOn()
        {
            var sw = new ItemSW { SwType = "4" };
            // Only "1" counts as on, so "true" on out2 shows off. The off output Command1 takes
            // the accent colour.
            sw.FromStatus("out0=1|out1=0|out2=true|out3=1|timer=0");
            Assert.Equal(new[] { "icon_sw_on.png", "icon_sw_off.png", "icon_sw_off.png", "icon_sw_on.png" }, new[] { sw.Command, sw.Command1, sw.Command2, sw.Command3 });
            Assert.Equal(ItemsBase.ColorAccent, sw.Command1_Color);
            Assert.False(sw.Offline);
        }

        [Fact]
        public void TimerAboveZeroShowsClickOnEveryOutput()
        {
            var sw = new ItemSW();
            // A timer of 2000 shows the click icon on every output, including out3 which is
            // absent, and is stored as statusTimer.
            sw.FromStatus("out0=1|timer=2000");
            Assert.Equal("icon_sw_click.png", sw.Command);
            Assert.Equal("icon_sw_click.png", sw.Command3);
            Assert.Equal(2000, sw.statusTimer);
        }

        [Theory]
        [InlineData("", false, false)]
        [InlineData("2", true, false)]
        [InlineData("4", true, true)]
        public void VisibleOutputsFollowSwType(string swType, bool second, bool thirdAndFourth)
        {
            // An empty SwType shows one output, "2" shows two and "4" shows four.
            // Command1_NotVisible is always the opposite of Command1_Visible.
            var sw = new ItemSW { SwType = swType };
            sw.refresh();
            Assert.Equal(second, sw.Command1_Visible);
            Assert.Equal(!second, sw.Command1_NotVisible);
            Assert.Equal(thirdAndFourth, sw.Command2_Visible);
            Assert.Equal(thirdAndFourth, sw.Command3_Visible);
        }

        [Fact]
        public void StatusWithoutTimerIsRejected()
        {
            // Without timer, statusParam gives "" for it (see ItemsBaseTests), and FromStatus is
            // expected to throw FormatException.
            Assert.Throws<FormatException>(() => new ItemSW().FromStatus("out0=1"));
        }

        [Fact]
        public void ChangingFreezesForThreeSeconds()
        {
            // changing clears lastStatus and shows loading icons. Moving freezeTo one second into
            // the past ends the freeze, which shows freezeTo holds DateTime ticks.
            var sw = new ItemSW { lastStatus = "out0=1|timer=0" };
            Assert.False(sw.freezed());
            sw.changing();
            Assert.True(sw.freezed());
            Assert.Null(sw.lastStatus);
            Assert.Equal("icon_sw_loading.png", sw.Command2);
            sw.freezeTo = DateTime.Now.AddSeconds(-1).Ticks;
            Assert.False(sw.freezed());
        }
    }

    public class ItemsBaseTests
    {
        [Theory]
        [InlineData("a=1|b=2", "b", "2")]
        [InlineData("a=1|a=2", "a", "1")]
        [InlineData("k=x=y", "k", "x")]
        [InlineData("a=1|b", "b", "")]
        [InlineData("a=1", "c", "")]
        public void StatusParamTakesTheFirstMatchingKey(string status, string key, string value)
        {
            // The first matching key wins, the value stops at the next '=', and a key with no '='
            // or a key that is absent gives "".
            Assert.Equal(value, new ItemsBase().statusParam(status, key));
        }

        [Theory]
        [InlineData("-30", "PERFETTA")]
        [InlineData("-50", "OTTIMA")]
        [InlineData("-67", "OTTIMA")]
        [InlineData("-70", "BUONA")]
        [InlineData("-75", "SCARSA")]
        [InlineData("-85", "PESSIMA")]
        public void RssiFallsInItsBand(string rssi, string band)
        {
            // For example, -67 still counts as OTTIMA while -70 is BUONA, and the band is followed
            // by the raw value and "dBm".
            Assert.Equal("Potenza segnale Wifi: " + band + " (" + rssi + " dBm)", new ItemsBase().getRssi(rssi));
        }

        [Theory]
        [InlineData("")]
        [InlineData("n/a")]
        public void RssiThatIsNotANumberGivesNothing(string rssi)
        {
            // Text that is not a number gives an empty string rather than a band.
            Assert.Equal("", new ItemsBase().getRssi(rssi));
        }
    }
}
