/*
 * Base for stored items: a primary key plus shared state, a time-based freeze check, a reader for
 * named values in a pipe-separated status string, and a formatter that labels a signal strength
 * given in dBm.
 */
using SQLite;
using System;

namespace AlviNor.Models
{
    public class ItemsBase
    {
        public const string ColorLoading = "#CCCCCC";
        public const string ColorPrimary = "#2196F3";
        public const string ColorAccent = "#96d1ff";
        public const string ColorWarning = "#c53d3d";

        /// <summary>
        /// SQLite uses Id as the primary key, so rows are matched, replaced and deleted by it.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }
        public string Description { get; set; }
        public bool Offline { get; set; } = false;
        public bool needRefresh { get; set; } = true;
        public string lastStatus { get; set; }
        public long freezeTo { get; set; } = 0;
        /// <summary>
        /// True while freezeTo, in DateTime ticks (100 ns units), is still ahead of the local
        /// clock; zero or negative never freezes. For example, Now.Ticks plus 50,000,000 freezes
        /// the item for five seconds.
        /// </summary>
        public bool freezed()
        {
           if (freezeTo > 0)
            {
                return DateTime.Now.Ticks < freezeTo;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the value of the first token named param, e.g. "a=1|b=2" with "b" gives "2".
        /// Tokens without '=' are skipped, a value ends at any second '=', and a missing name gives
        /// "".
        /// </summary>
        public string statusParam(string status, string param)
        {
            Char delimiter = '|';
            var tokens = status.Split(delimiter);
            foreach (var token in tokens)
            {
                if (token.Contains("="))
                {
                    var items = token.Split('=');
                    if (items[0] == param)
                    {
                        return items[1];
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Empty or unparseable input gives "". Otherwise the first tier reached wins: "-65" fails
        /// &gt;= -30 but passes &gt;= -67, giving OTTIMA (-65 dBm).
        /// </summary>
        public string getRssi(string rssi)
        {
            double rssiNumber = 0;
            if (rssi != "" && Double.TryParse(rssi, out rssiNumber))
            {
                string statusWifi = "";
                if (rssiNumber >= -30)
                {
                    statusWifi = "PERFETTA";
                }
                else if (rssiNumber >= -67)
                {
                    statusWifi = "OTTIMA";
                }
                else if (rssiNumber >= -70)
                {
                    statusWifi = "BUONA";
                }
                else if (rssiNumber >= -80)
                {
                    statusWifi = "SCARSA";
                }
                else
                {
                    statusWifi = "PESSIMA";
                }
                return "Potenza segnale Wifi: " + statusWifi + " (" + rssi + " dBm)";
            }
            return "";
        }
    }
}
