/*
 * Holds max and step as plain properties, and offset as the one property that raises
 * PropertyChanged. _offset is public, so writing it directly changes the value without notifying
 * bindings; set offset instead.
 */
using System;
using System.Runtime.CompilerServices;

namespace TelemetryViewer.Models {
    public class ViewConfig : System.ComponentModel.INotifyPropertyChanged {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "") {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public int max { get; set; }
        public int step { get; set; }
        public int _offset;
        public int offset {
            get {
                return _offset;
            }
            set {
                _offset = value;
                NotifyPropertyChanged("offset");
            }
        }
    }
}
