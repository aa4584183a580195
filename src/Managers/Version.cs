/*
 * Checks the running assembly version against a remote service. Check posts the version as JSON to
 * "appversion" under the configured version URL and stores the reply in versionValidity. A
 * non-success status produces a local result marked inactive with version "Not Found". An
 * exception instead shows an error toast on the UI thread.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using TelemetryViewer.Models;
using ToastNotifications.Messages;

namespace TelemetryViewer.Managers
{
    class Version
    {
        public ToastNotifications.Notifier notifier = null;

        public Version(ToastNotifications.Notifier not)
        {
            notifier = not;
        }
        public AppVersion version { get; set; }
        public VersionValidity versionValidity { get; set; }
        public void Check()
        {
            version = new AppVersion();
            // The assembly version is sent as text in major.minor.build.revision form.
            version.version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // check on the net
            var handler = new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual
            };


            HttpClient client = new HttpClient(handler);
            client.BaseAddress = new Uri(Properties.Settings.Default.versionUrl);

            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                // .Result blocks the calling thread until the service replies.
                HttpResponseMessage response = client.PostAsync("appversion", new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(version), Encoding.UTF8, "application/json")).Result;
                if (response.IsSuccessStatusCode)
                {
                    versionValidity = response.Content.ReadAsAsync<VersionValidity>().Result;
                }
                else
                {
                    // Callers that check versionValidity.active then see an inactive version when
                    // the service answers with an error status.
                    versionValidity = new VersionValidity();
                    versionValidity.active = false;
                    versionValidity.version = "Not Found";
                }
            }
            catch (Exception ex)
            {
                // error
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Here versionValidity is not assigned, so it keeps its earlier value, which
                    // is null on the first call, while version is already set.
                    notifier.ShowError("An error occurred reading authorization! Please check your internet connection.");
                }));
            }
        }

    }
}
