/*
 * A tree node that carries identifiers, a path, a circuit number and a date in Unix seconds, with
 * its child nodes in Items. The three UI flags raise PropertyChanged when set, while the data
 * fields are plain auto-properties. string_date renders date as local time.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace TelemetryViewer.Models
{
    class TreeItem : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isExpanded;
        private bool _isSelected;
        private bool _toModify;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public int id { get; set; }
        public string name { get; set; }
        public int type { get; set; }
        public int parent { get; set; }
        public string path { get; set; }
        public int progr { get; set; }
		public int circuit { get; set; }
        public long date { get; set; }


        public bool isExpanded {
            get {
                return _isExpanded;
            }
            set {
                _isExpanded = value;
                NotifyPropertyChanged("isExpanded");
            }
         }
        public bool isSelected {
            get {
                return _isSelected;
            }
            set {
                _isSelected = value;
                NotifyPropertyChanged("isSelected");
            }
        }
        public bool toModify
        {
            get
            {
                return _toModify;
            }
            set
            {
                _toModify = value;
                NotifyPropertyChanged("toModify");
            }
        }

        /// <summary>
        /// Counts date as seconds after the Unix epoch in UTC, converts the result to local time
        /// and formats it with the current culture. For example, 86400 is exactly one day past the
        /// epoch.
        /// </summary>
        public string string_date
        {
            get {
                var dtDateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                dtDateTime = dtDateTime.AddSeconds(date).ToLocalTime();
                return dtDateTime.ToString();
            }
        }
        public ObservableCollection<TreeItem> Items { get; set; }

        /// <summary>
        /// toModify is set through its property, so it raises PropertyChanged before any handler
        /// can be attached. Items starts empty.
        /// </summary>
        public TreeItem()
        {
            toModify = false;
            Items = new ObservableCollection<TreeItem>();
        }

        /// <summary>
        /// Copies the data fields. Items becomes a new collection that holds the same child
        /// objects, so the children are shared, and the three flags start false. A source with null
        /// Items makes this throw.
        /// </summary>
        public TreeItem(TreeItem i) {
            id = i.id;
            name = i.name;
            type = i.type;
            path = i.path;
            parent = i.parent;
			circuit = i.circuit;
            date = i.date;
            progr = i.progr;
            Items = new ObservableCollection<TreeItem>(i.Items);
        }
    }
}
