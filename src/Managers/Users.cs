/*
 * Holds login state for data binding and sends two kinds of login request to the configured
 * server. Login posts the login property as JSON to "login", and HwLogin posts a caller-supplied
 * object to "hwlogin". Each waits synchronously for the reply and stores the returned user in
 * currentUser on success. Any other outcome shows an error toast through the UI dispatcher.
 * Setting currentUser raises change notices for currentUser and isUserLogged, which is how a
 * visibility binding follows a login; a user counts as logged in when currentUser is set and its
 * id is not zero.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using TelemetryViewer.Models;
using ToastNotifications.Messages;

namespace TelemetryViewer.Managers
{
    class Users : INotifyPropertyChanged
    {
        Models.Login _login = null;
        Models.User _currentUser = null;
        Visibility _spinner;
        public ToastNotifications.Notifier notifier = null;
        MaterialDesignThemes.Wpf.DialogHost dialogLogin { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public Models.Login login {
            get
            {
                return _login;
            }
            set
            {
                _login = value;
                NotifyPropertyChanged("login");
            }
        }
        public Models.User currentUser {
            get
            {
                return _currentUser;
            }
            set
            {
                // isUserLogged has no setter and is computed from currentUser, so its change has
                // to be announced here.
                _currentUser = value;
                NotifyPropertyChanged("currentUser");
                NotifyPropertyChanged("isUserLogged");
            }
        }

        public Visibility isUserLogged
        {
            get
            {
                // An id of 0 counts as logged out, the same as a null user.
                if (currentUser == null || currentUser.id == 0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public bool isLogged()
        {
            return (currentUser != null && currentUser.id != 0);
        }

        public Users(ToastNotifications.Notifier not, MaterialDesignThemes.Wpf.DialogHost dl)
        {
            notifier = not;
            // Starting with new Login and User objects gives bindings non-null targets; whether
            // the logged-in UI shows then depends on the new user's id.
            login = new Models.Login();
            currentUser = new Models.User();
            dialogLogin = dl;
        }

        public void Login()
        {
            // With Manual, client certificates come only from the handler's own collection, and
            // none are added here.
            var handler = new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual
            };


            HttpClient client = new HttpClient(handler);
            // A new client is built on every call. Relative paths such as "login" resolve against
            // serverUrl, so a base URL with a path needs a trailing slash for "login" to be
            // appended rather than replace its last segment.
            client.BaseAddress = new Uri(Properties.Settings.Default.serverUrl);

            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // The credentials are whatever the bound login object holds at the moment of the call.
            var strLogin = Newtonsoft.Json.JsonConvert.SerializeObject(login);

            try
            {
                // .Result blocks the calling thread until the response arrives.
                HttpResponseMessage response = client.PostAsync("login", new StringContent(strLogin, Encoding.UTF8, "application/json")).Result;
                if (response.IsSuccessStatusCode)
                {
                    // ReadAsAsync deserializes the JSON body into a User, and assigning it raises
                    // the isUserLogged notice.
                    currentUser = response.Content.ReadAsAsync<Models.User>().Result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // A 401 status is reported as bad credentials, and other failure codes get the
                    // generic message.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        notifier.ShowError("You have entered an invalid username or password!");
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        notifier.ShowError("An error occurred during login!");
                    }));
                }
            }
            catch (Exception ex)
            {
                // error
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Network and deserialization errors end here with the generic message, and
                    // currentUser keeps its previous value.
                    notifier.ShowError("An error occurred during login!");
                }));
            }
        }

        /// <summary>
        /// This follows the same flow and outcomes as Login, but posts the caller's object to
        /// "hwlogin" instead of the login property.
        /// </summary>
        public void HwLogin(Models.HwLogin hwlogin)
        {
            var handler = new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual
            };


            HttpClient client = new HttpClient(handler);
            client.BaseAddress = new Uri(Properties.Settings.Default.serverUrl);

            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var strLogin = Newtonsoft.Json.JsonConvert.SerializeObject(hwlogin);

            try
            {
                HttpResponseMessage response = client.PostAsync("hwlogin", new StringContent(strLogin, Encoding.UTF8, "application/json")).Result;
                if (response.IsSuccessStatusCode)
                {
                    currentUser = response.Content.ReadAsAsync<Models.User>().Result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        notifier.ShowError("You have entered an invalid username or password!");
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        notifier.ShowError("An error occurred during login!");
                    }));
                }
            }
            catch (Exception ex)
            {
                // error
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    notifier.ShowError("An error occurred during login!");
                }));
            }
        }
    }
}
