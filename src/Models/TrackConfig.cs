/*
 * Plain get/set settings with no logic or checks: the strings ending in Ch, lapTime, and numeric
 * values such as lapMode, refresh and freq.
 */
using System.Runtime.CompilerServices;

namespace TelemetryViewer.Models {
    public class TrackConfig {
        public int idMatrix { get; set; }
        public string speedCh { get; set; }
        public string deltaCh { get; set; }
        public string accCh { get; set; }
        public string latCh { get; set; }
        public string lonCh { get; set; }
        public string lapTrCh { get; set; }
        public string lapTr2Ch { get; set; }
        public int lapMode { get; set; }
        public int refresh { get; set; }
        public string lapTime { get; set; }
        public string lapTypeCh { get; set; }
        /// <summary>
        /// lapTypeTh, freq and distStep are short, so each holds at most 32767.
        /// </summary>
        public short lapTypeTh { get; set; }
        public short freq { get; set; }
        public short distStep { get; set; }
        public int coordRadius { get; set; }

    }
}
