/*
 * Tracks which modal panel is visible, using one Visibility property per panel for WPF binding.
 * Every panel setter first collapses all fifteen backing fields, then stores its own value, then
 * raises change for all fifteen. So at most one panel is ever not collapsed, and even setting a
 * panel to Collapsed hides all the others. newItem is separate from this scheme and is not reset
 * by it.
 */
using System.ComponentModel;
using System.Windows;
using TelemetryViewer.Models;

namespace TelemetryViewer.Managers
{
    class Modals : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each assignment here goes through a setter that collapses everything anyway, so the
        /// result is all panels collapsed and no newItem.
        /// </summary>
        public Modals()
        {
            login = Visibility.Collapsed;
            version = Visibility.Collapsed;
            newEvent = Visibility.Collapsed;
            newSession = Visibility.Collapsed;
            newRun = Visibility.Collapsed;
            option = Visibility.Collapsed;
            predicted = Visibility.Collapsed;
            matrix_config = Visibility.Collapsed;
            matrix_channels = Visibility.Collapsed;
            conn_status = Visibility.Collapsed;
            report_config = Visibility.Collapsed;
            chart_config = Visibility.Collapsed;
            map_config = Visibility.Collapsed;
            license = Visibility.Collapsed;
            event_info = Visibility.Collapsed;
            newItem = null;
        }
        //Hanno visibilita mutuamente esclusiva.
        private void NotifyAll()
        {
            NotifyPropertyChanged("login");
            NotifyPropertyChanged("report_config");
            NotifyPropertyChanged("matrix_channels");
            NotifyPropertyChanged("matrix_config");
            NotifyPropertyChanged("chart_config");
            NotifyPropertyChanged("conn_status");
            NotifyPropertyChanged("predicted");
            NotifyPropertyChanged("option");
            NotifyPropertyChanged("version");
            NotifyPropertyChanged("newEvent");
            NotifyPropertyChanged("newSession");
            NotifyPropertyChanged("newRun");
            NotifyPropertyChanged("map_config");
            NotifyPropertyChanged("license");
            NotifyPropertyChanged("event_info");
        }
        /// <summary>
        /// Writes the backing fields directly, so no events fire until the caller's NotifyAll.
        /// </summary>
        private void CollapseAll()
        {
            _login = Visibility.Collapsed;
            _matrix_config = Visibility.Collapsed;
            _matrix_channels = Visibility.Collapsed;
            _report_config = Visibility.Collapsed;
            _chart_config = Visibility.Collapsed;
            _conn_status = Visibility.Collapsed;
            _predicted = Visibility.Collapsed;
            _version = Visibility.Collapsed;
            _newEvent = Visibility.Collapsed;
            _newSession = Visibility.Collapsed;
            _newRun = Visibility.Collapsed;
            _option = Visibility.Collapsed;
            _map_config = Visibility.Collapsed;
            _license = Visibility.Collapsed;
            _event_info = Visibility.Collapsed;
        }

        TreeItem _newItem;
        /// <summary>
        /// Plain notifying property: changing it does not affect any panel visibility.
        /// </summary>
        public TreeItem newItem { get { return _newItem; } set { _newItem = value; NotifyPropertyChanged("newItem"); } }

        //License
        Visibility _license;
        /// <summary>
        /// Like every panel setter below, this collapses the others before storing its value.
        /// Setting it to Visible is how one panel replaces another.
        /// </summary>
        public Visibility license { get { return _license; } set { CollapseAll(); _license = value; NotifyAll(); } }


        //Login
        Visibility _login;
        public Visibility login { get { return _login; } set { CollapseAll(); _login = value; NotifyAll(); } }

        //EVENTINFO
        Visibility _event_info;
        public Visibility event_info { get { return _event_info; } set { CollapseAll(); _event_info = value; NotifyAll(); } }

        //Map Configuration
        Visibility _map_config;
        public Visibility map_config { get { return _map_config; } set { CollapseAll(); _map_config = value; NotifyAll(); } }

        //Report Configuration
        Visibility _report_config;
        public Visibility report_config { get { return _report_config; } set { CollapseAll(); _report_config = value; NotifyAll(); } }

        //Chart Configuration
        Visibility _chart_config;
        public Visibility chart_config { get { return _chart_config; } set { CollapseAll(); _chart_config = value; NotifyAll(); } }

        //Matrix Channels
        Visibility _matrix_channels;
        public Visibility matrix_channels { get { return _matrix_channels; } set { CollapseAll(); _matrix_channels = value; NotifyAll(); } }

        //Connection Status
        Visibility _conn_status;
        public Visibility conn_status { get { return _conn_status; } set { CollapseAll(); _conn_status = value; NotifyAll(); } }

        //Matrix Configuration
        Visibility _matrix_config;
        public Visibility matrix_config { get { return _matrix_config; } set { CollapseAll(); _matrix_config = value; NotifyAll(); } }
        
        //Predicted Lap
        Visibility _predicted;
        public Visibility predicted { get { return _predicted; } set { CollapseAll(); _predicted = value; NotifyAll(); } }
       
        //Options
        Visibility _option;
        public Visibility option { get { return _option; } set { CollapseAll(); _option = value; NotifyAll(); } }

        //Version
        Visibility _version;
        public Visibility version { get { return _version; } set { CollapseAll(); _version = value; NotifyAll(); } }

        //New Event
        Visibility _newEvent;
        public Visibility newEvent { get { return _newEvent; } set { CollapseAll(); _newEvent = value; NotifyAll(); } }

        //New Session
        Visibility _newSession;
        public Visibility newSession { get { return _newSession; } set { CollapseAll(); _newSession = value; NotifyAll(); } }

        //New Run
        Visibility _newRun;
        public Visibility newRun { get { return _newRun; } set { CollapseAll(); _newRun = value; NotifyAll(); } }

    }
}
