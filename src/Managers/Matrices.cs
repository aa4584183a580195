/*
 * Holds the list of matrices fetched from the server whose base address is the serverUrl
 * application setting. The constructor starts with an empty collection. init then sends a GET for
 * "matrices" with a JSON Accept header, blocking on .Result, and replaces the collection only when
 * the status is a success.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using TelemetryViewer.Models;

namespace TelemetryViewer.Managers
{
    class Matrices : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        ObservableCollection<Matrix> _matrices;
        public ObservableCollection<Matrix> matrices { get { return _matrices; } set { _matrices = value; NotifyPropertyChanged("matrices"); } }

        public Matrices()
        {
            matrices = new ObservableCollection<Matrix>();
        }

        public void init()
        {
            HttpClient client = new HttpClient(
                new HttpClientHandler
                {
                    ClientCertificateOptions = ClientCertificateOption.Manual
                })
            {
                BaseAddress = new Uri(Properties.Settings.Default.serverUrl)
            };
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            try
            {
                // A non-success status leaves the current collection in place. Any exception, from
                // the request or from reading the body, is caught and ignored.
                HttpResponseMessage response = client.GetAsync("matrices").Result;
                if (response.IsSuccessStatusCode)
                {
                    matrices = response.Content.ReadAsAsync<ObservableCollection<Matrix>>().Result;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
