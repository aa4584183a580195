/*
 * Holds the lookup lists that views bind to: position modes and circuits. The constructor gives
 * both properties empty collections. init then fills them: it adds two fixed position modes, and
 * it replaces circuits with the list a server returns for the relative path circuits, fetched
 * synchronously. Both properties raise PropertyChanged when reassigned, so a binding follows a
 * replaced collection as well as items added to an existing one.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using TelemetryViewer.Models;
using System.Net.Http;
using System.Net.Http.Headers;
namespace TelemetryViewer.Managers {
    class Domains : System.ComponentModel.INotifyPropertyChanged {
        private ObservableCollection<PositionMode> _positionModes;
        private ObservableCollection<Circuit> _circuits;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "") {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public ObservableCollection<PositionMode> positionModes {
            get {
                return _positionModes;
            }
            set {
                _positionModes = value;
                NotifyPropertyChanged("positionModes");
            }
        }
        public ObservableCollection<Circuit> circuits {
            get {
                return _circuits;
            }
            set {
                _circuits = value;
                NotifyPropertyChanged("circuits");
            }
        }

        public Domains() {
            circuits = new ObservableCollection<Circuit>();
            positionModes = new ObservableCollection<PositionMode>();
        }
        /// <summary>
        /// Each call appends the two modes again, and a failed request or a non-success status
        /// leaves circuits as it was.
        /// </summary>
        public void init() {
            positionModes.Add(new PositionMode{id=0, name="Distance"});
            positionModes.Add(new PositionMode{id=1, name="Gps"});

            var httpClient = new HttpClient(new HttpClientHandler() {
                ClientCertificateOptions = ClientCertificateOption.Manual
            });
            // This line sits outside the try, so an empty or malformed serverUrl makes init throw
            // instead of being swallowed.
            httpClient.BaseAddress = new Uri(Properties.Settings.Default.serverUrl);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try {
                // .Result blocks the caller until the response arrives, and a network failure
                // surfaces as an exception that the catch below absorbs.
                var response = httpClient.GetAsync("circuits").Result;
                if (response.IsSuccessStatusCode) {
                    circuits = response.Content.ReadAsAsync<ObservableCollection<Circuit>>().Result;
                }
            } catch (Exception) {
            }
        }
    }
}
