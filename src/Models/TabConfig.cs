/*
 * Holds one tab's Id, Title and Active flag, plus its chart, alarm and coded configuration
 * collections. SCI_SerieColorBrush indexes chartConfig to choose series colours.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace TelemetryViewer.Models {
    public class TabConfig : System.ComponentModel.INotifyPropertyChanged {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "") {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// These auto-properties store their values without calling NotifyPropertyChanged, so
        /// replacing one is not announced to bindings.
        /// </summary>
        public int Id { get; set; }
        public bool Active { get; set; }
        public string Title { get; set; }
        public ObservableCollection<ChartConfig> chartConfig { get; set; }
        public ObservableCollection<AlarmConfig> alarmConfig { get; set; }
        public ObservableCollection<AlarmConfig> codedConfig { get; set; }
    }
}
