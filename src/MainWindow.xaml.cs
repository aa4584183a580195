/*
 * Drives the main telemetry window: it builds the toast notifier, the version manager and the
 * MainViewModel, restores remembered credentials, and routes button, menu and grid events to the
 * managers held by the view model. Most dialogs follow one pattern: a handler sets a Visibility
 * flag on modalsManager and opens the shared Dialog, and the matching close or save handler shuts
 * it. Tree menu items pass an event, session, run or lap id through CommandParameter; handlers
 * look the item up in eventExplorerManager, expand and select it, and hand it to receiverManager
 * to capture or replay. Playback position lives in receiverManager.viewConfig.offset, which the
 * resync and 30-step buttons move before asking for a viewData refresh. The DataGrid sizing
 * handlers share out the remaining width across columns and keep the last row selected and in
 * view.
 */
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data;
using MaterialDesignThemes.Wpf;
using System.Reflection;
using TelemetryManager.ViewModel;
using TelemetryViewer.Models;
using TelemetryManager;
using System.Collections.Generic;
using System.Linq;
using ToastNotifications;
using ToastNotifications.Position;
using System.Threading.Tasks;
using TelemetryViewer.Managers;
using System.Threading;
using System.Security.Cryptography;
using System.Text;

namespace TelemetryViewer
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared with the version manager and the view model, so every toast from any of them uses
        /// the settings configured in the constructor.
        /// </summary>
        public Notifier notifier;
        /// <summary>
        /// Created inside CheckVersion, not in a field initializer; every handler below reaches the
        /// managers through it.
        /// </summary>
        private MainViewModel mainModelView;
        private Managers.Version versionManager;
        private bool stopChange = false;

        public MainWindow()
        {
            // Must run first so that named elements such as Dialog, rememeber_login and
            // password_login exist before anything below touches them.
            InitializeComponent();

            // Set before the notifier is configured because the position provider on the next
            // lines reads Application.Current.MainWindow as its parent window.
            Application.Current.MainWindow = this;

            // Toasts last three seconds, at most five are shown at once, they sit near the
            // top-right corner 10 px in and 60 px down, and they don't stay above other windows.
            this.notifier = new Notifier(cfg =>
            {
                cfg.LifetimeSupervisor = new ToastNotifications.Lifetime.TimeAndCountBasedLifetimeSupervisor(notificationLifetime: TimeSpan.FromSeconds(3), maximumNotificationCount: ToastNotifications.Lifetime.MaximumNotificationCount.FromCount(5));
                cfg.PositionProvider = new WindowPositionProvider(parentWindow: Application.Current.MainWindow, corner: ToastNotifications.Position.Corner.TopRight, offsetX: 10, offsetY: 60);
                cfg.Dispatcher = Application.Current.Dispatcher;
                cfg.DisplayOptions.TopMost = false;
            });
            this.versionManager = new Managers.Version(notifier);

            // CheckVersion is async void; its synchronous part builds mainModelView and sets
            // DataContext before its first await, so the lines below can already use mainModelView
            // even though the version check is still running on a worker thread.
            CheckVersion();

            // The window title ends with the executing assembly's version number.
            this.Title = "OBVOLIX Viewer " + Assembly.GetExecutingAssembly().GetName().Version;


            // An empty saved user name means credentials were not remembered, so nothing is
            // restored; otherwise the checkbox, user name and decrypted password are put back.
            if (Properties.Settings.Default.userName != string.Empty)
            {
                this.rememeber_login.IsChecked = Properties.Settings.Default.rememberMe;
                this.mainModelView.userManager.login.username = Properties.Settings.Default.userName;
                // Goes through UnprotectPassword, which also copes with values that can't be
                // decrypted for the current user.
                this.password_login.Password = UnprotectPassword(Properties.Settings.Default.passUser);

            }
            // Gives the license manager the same dialog host the window uses for its own modals.
            this.mainModelView.licenseManager.Dialog = Dialog;


        }

        /// <summary>
        /// Encrypts with Windows DPAPI under the current user's scope and stores the bytes as
        /// Base64 text; an empty or null password is stored as an empty string.
        /// </summary>
        private static string ProtectPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                return string.Empty;
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses ProtectPassword. If the stored text isn't valid Base64, or DPAPI can't decrypt
        /// it for the current user, the stored text is returned unchanged and used as the password.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            if (string.IsNullOrEmpty(stored))
                return string.Empty;
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

        /// <summary>
        /// Builds the view model first, then runs versionManager.Check on a thread-pool thread, and
        /// back on the UI thread picks a modal from the result.
        /// </summary>
        private async void CheckVersion()
        {
            // Dialog is passed in so the view model can open the same dialog host the window uses.
            this.mainModelView = new MainViewModel(notifier, Dialog);
            this.DataContext = this.mainModelView;

            await Task.Run(() => {

                // Runs off the UI thread so the window stays responsive while the check is in
                // progress.
                this.versionManager.Check();
            });
            // An inactive version shows the version modal; an active one moves on to the license
            // modal; a null versionValidity opens no modal at all.
            if (this.versionManager.versionValidity != null && !this.versionManager.versionValidity.active)
            {
                this.mainModelView.modalsManager.version = Visibility.Visible;
                Dialog.IsOpen = true;
            } 
            else if (this.versionManager.versionValidity != null && this.versionManager.versionValidity.active)
            {
                this.mainModelView.modalsManager.license = Visibility.Visible;
                Dialog.IsOpen = true;
                // Re-asserted after the await, as the constructor and the Loaded handler also do,
                // so MainWindow keeps pointing at this window.
                Application.Current.MainWindow = this;
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow = this; 
        }

        //BACK OFFICE Button
        public async void loginButton_Key(object sender, KeyEventArgs e)
        {
            // Only Enter triggers a login; every other key is ignored. The steps that follow are
            // the same as in loginButton_Click.
            if(e.Key == Key.Enter)
            {
                Dialog.IsOpen = false;
                // With "remember" ticked, the user name and the DPAPI-protected password are
                // saved; otherwise both saved values are blanked, which stops the constructor from
                // restoring them next time.
                if (this.rememeber_login.IsChecked.GetValueOrDefault() == true)
                {
                    Properties.Settings.Default.userName = this.username_login.Text;
                    Properties.Settings.Default.passUser = ProtectPassword(this.password_login.Password);
                    Properties.Settings.Default.Save();
                }
                else
                {
                    Properties.Settings.Default.userName = string.Empty;
                    Properties.Settings.Default.passUser = string.Empty;
                    Properties.Settings.Default.Save();
                }

                // IsChecked.Value throws if the checkbox is in its indeterminate state; the
                // earlier check uses GetValueOrDefault and treats that state as unticked.
                Properties.Settings.Default.rememberMe = this.rememeber_login.IsChecked.Value;
                Properties.Settings.Default.Save();

                // Login runs on a worker thread; isLogged is read only after it finishes.
                await Task.Run(() => {
                    this.mainModelView.userManager.Login();
                });
                if (this.mainModelView.userManager.isLogged())
                {
                    this.toggle_event_list();
                    // On success, currentUser.system must hold an integer string, because
                    // Int32.Parse throws on anything else; the number is handed to the receiver
                    // setup.
                    this.mainModelView.receiverManager.Setup(Int32.Parse(this.mainModelView.userManager.currentUser.system));
                }
                else
                {
                    // On failure the login modal is shown again, since the dialog was closed at
                    // the start of the handler.
                    this.mainModelView.modalsManager.login = Visibility.Visible;
                    Dialog.IsOpen = true;
                }
            }

        }
        /// <summary>
        /// Same sequence as loginButton_Key, started from the button: close the dialog, save or
        /// clear the remembered credentials, log in on a worker thread, then open the event list or
        /// show the login modal again.
        /// </summary>
        public async void loginButton_Click(object Sender, RoutedEventArgs e)
        {
            Dialog.IsOpen = false;
            if (this.rememeber_login.IsChecked.GetValueOrDefault() == true)
            {
                Properties.Settings.Default.userName = this.username_login.Text;
                Properties.Settings.Default.passUser = ProtectPassword(this.password_login.Password);
                Properties.Settings.Default.Save();
            }
            else
            {
                Properties.Settings.Default.userName = string.Empty;
                Properties.Settings.Default.passUser = string.Empty;
                Properties.Settings.Default.Save();
            }

            Properties.Settings.Default.rememberMe = this.rememeber_login.IsChecked.Value;
            Properties.Settings.Default.Save();

            await Task.Run(() => {
                this.mainModelView.userManager.Login();
            });
            if (this.mainModelView.userManager.isLogged())
            {
                this.toggle_event_list();
                this.mainModelView.receiverManager.Setup(Int32.Parse(this.mainModelView.userManager.currentUser.system));
            }
            else
            {
                this.mainModelView.modalsManager.login = Visibility.Visible;
                Dialog.IsOpen = true;
            }
        }

        private void password_Changed(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a bindable dependency property in WPF, so each change is
            // copied into the login model by hand.
            this.mainModelView.userManager.login.password = this.password_login.Password;
        }

        /// <summary>
        /// Stops any capture or replay first, then replaces the current user with an empty User and
        /// hides the side panels; the login modal appears only if isLogged reports false for that
        /// empty user.
        /// </summary>
        public async void logoutButton_Click(object Sender, RoutedEventArgs e)
        {
            disconnect();
            this.mainModelView.userManager.currentUser = new Models.User();
            this.close_event_list();
            this.close_map();
            if (!this.mainModelView.userManager.isLogged())
            {
                this.mainModelView.modalsManager.login = Visibility.Visible;
                Dialog.IsOpen = true;
            }
        }

        public async void exitButton_Click(object Sender, RoutedEventArgs e)
        {
            // Clears the current user before shutdown; exit_Click shuts down without doing so.
            this.mainModelView.userManager.currentUser = new Models.User();
            Application.Current.Shutdown();
        }

        public async void exit_Click(object Sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        public void map_config_open(object Sender, RoutedEventArgs e)
        {
            // Reloads the map configuration into the manager before the modal is shown.
            this.mainModelView.mapManager.GetNewConfig();
            this.mainModelView.modalsManager.map_config = Visibility.Visible;
            Dialog.IsOpen = true;
        }
        public void map_config_save(object Sender, RoutedEventArgs e)
        {
            // Applies the edited configuration, hides the modal flag and closes the dialog.
            this.mainModelView.mapManager.SetNewConfig();
            this.mainModelView.modalsManager.map_config = Visibility.Collapsed;
            Dialog.IsOpen = false;
        }
        public void map_config_close(object Sender, RoutedEventArgs e)
        {
            // Calls GetNewConfig again, the same call used on opening, instead of SetNewConfig.
            this.mainModelView.mapManager.GetNewConfig();
            this.mainModelView.modalsManager.map_config = Visibility.Collapsed;
            Dialog.IsOpen = false;
        }
        public void predicted_open(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.modalsManager.predicted = Visibility.Visible;
            Dialog.IsOpen = true;
        }
        public void predicted_close(object Sender, RoutedEventArgs e)
        {
            // Only closes the dialog; the predicted flag on modalsManager is left as it was.
            Dialog.IsOpen = false;
        }
        public void option_open(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.modalsManager.option = Visibility.Visible;
            Dialog.IsOpen = true;
        }
        public void option_close(object Sender, RoutedEventArgs e)
        {
            Dialog.IsOpen = false;
        }

        public void enable_car_over(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.receiverManager.carOverPos = Visibility.Visible;
            // Changing the overlay also resets resynkTimer to zero, as the playback buttons
            // further down do.
            this.mainModelView.receiverManager.resynkTimer = 0;
        }

        public void disable_car_over(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.receiverManager.carOverPos = Visibility.Collapsed;
            this.mainModelView.receiverManager.resynkTimer = 0;
        }

        public void chart_config_close(object Sender, RoutedEventArgs e)
        {
            // Closing without saving reloads tabConfig from eventExplorerManager, then raises a
            // change notification so bindings pick it up.
            this.mainModelView.receiverManager.tabConfig = this.mainModelView.eventExplorerManager.GetTabConfig();
            this.mainModelView.receiverManager.PublicNotify("tabConfig");
            Dialog.IsOpen = false;
        }

        private void row_sel(object sender, EventArgs e)
        {
            var selrow = this.SectorReport.SelectedIndex;
        }

        public void report_config_close(object Sender, RoutedEventArgs e)
        {
            // Rebuilds the report configuration from the current matrix, passing null for the
            // first argument, then notifies bindings.
            this.mainModelView.receiverManager.reportConfig = this.mainModelView.eventExplorerManager.GetReportConfig(null, this.mainModelView.receiverManager.matrix);
            this.mainModelView.receiverManager.PublicNotify("reportConfig");
            Dialog.IsOpen = false;
        }

        public void matrix_channels_open(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.modalsManager.matrix_channels = Visibility.Visible;
            Dialog.IsOpen = true;
        }

        public void matrix_config_open(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.modalsManager.matrix_config = Visibility.Visible;
            Dialog.IsOpen = true;
        }

        public void conn_status_open(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.modalsManager.conn_status = Visibility.Visible;
            Dialog.IsOpen = true;
        }
        public void report_config_open(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.modalsManager.report_config = Visibility.Visible;
            Dialog.IsOpen = true;
        }
        public void chart_config_open(object Sender, RoutedEventArgs e)
        {
            // The preferences modal always opens on its first tab, and bindings are refreshed
            // before it becomes visible.
            this.preferencesTabs.SelectedIndex = 0;
            this.mainModelView.receiverManager.PublicNotify("viewData");
            this.mainModelView.receiverManager.PublicNotify("tabConfig");
            this.mainModelView.modalsManager.chart_config = Visibility.Visible;
            Dialog.IsOpen = true;
        }

        public void report_config_save(object Sender, RoutedEventArgs e)
        {
            // Saves the report configuration against the current event, then resizes the report
            // header grid so its column widths match the new set of active entries before the
            // dialog closes.
            this.mainModelView.eventExplorerManager.SaveReportConfig(this.mainModelView.receiverManager.evnt, this.mainModelView.receiverManager.reportConfig);
            this.mainModelView.receiverManager.PublicNotify("reportConfig");
            this.grid_auto_size_header_2(LapReportHeader2, null);
            Dialog.IsOpen = false;
        }
        public void chart_config_save(object Sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the save and the notifications on the dispatcher; since this
            // handler is itself on the UI thread, the queued work runs only after it returns, so
            // the dialog is closed before the save happens.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                this.mainModelView.eventExplorerManager.SaveTabConfig(this.mainModelView.receiverManager.tabConfig);
                this.mainModelView.receiverManager.PublicNotify("viewData");
                this.mainModelView.receiverManager.PublicNotify("tabConfig");
            }));

            Dialog.IsOpen = false;
        }

        public void chart_config_reset(object Sender, RoutedEventArgs e)
        {
            // Replaces tabConfig with the reset result, notifies, and returns the preferences
            // modal to its first tab; nothing is saved here.
            this.mainModelView.receiverManager.tabConfig = this.mainModelView.eventExplorerManager.ResetTabConfig();
            this.mainModelView.receiverManager.PublicNotify("tabConfig");

            this.preferencesTabs.SelectedIndex = 0;
        }

        public void report_config_reset(object Sender, RoutedEventArgs e)
        {
            // Reset is computed from the current matrix and only pushed to the bindings;
            // report_config_save is what persists it.
            this.mainModelView.receiverManager.reportConfig = this.mainModelView.eventExplorerManager.ResetReportConfig(this.mainModelView.receiverManager.matrix);
            this.mainModelView.receiverManager.PublicNotify("reportConfig");
        }

        public void event_info_open(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.modalsManager.event_info = Visibility.Visible;
            Dialog.IsOpen = true;
        }

        public void updateTabItem(object sender, DependencyPropertyChangedEventArgs e)
        {
            
            // Selects the first tab whose Visibility is Visible and stops there; if none are
            // visible the selection is left alone.
            for (int tab = 0; tab < this.Tabs.Items.Count; tab++)
            {
                if(((TabItem)this.Tabs.Items[tab]).Visibility == System.Windows.Visibility.Visible)
                {
                    this.Tabs.SelectedIndex = tab;
                    this.UpdateLayout();
                    break;
                }
            }
        }


        public void toggle_event_list_Btn(object Sender, RoutedEventArgs e)
        {
            this.toggle_event_list();
        }

        public void toggle_event_list()
        {
            // A width under 40 px is treated as closed: opening sets a 200 px minimum and a 300 px
            // width, and closing sets both to zero so the column collapses.
            if(this.eventListColumn.ActualWidth < 40)
            {
                this.eventListColumn.MinWidth = 200;
                this.eventListColumn.Width = new GridLength(300);
            } 
            else
            {
                this.eventListColumn.MinWidth = 0;
                this.eventListColumn.Width = new GridLength(0);
            }
        }
        /// <summary>
        /// Unlike toggle_event_list, these two force one state regardless of the current width.
        /// </summary>
        public void close_event_list()
        {
            this.eventListColumn.MinWidth = 0;
            this.eventListColumn.Width = new GridLength(0);
        }
        public void open_event_list()
        {
            this.eventListColumn.MinWidth = 200;
            this.eventListColumn.Width = new GridLength(300);
        }

        public void toggle_map()
        {
            // Same 40 px threshold as the event list; the map opens at 350 px with a 300 px
            // minimum, and the alarm row is shown or collapsed together with the map column.
            if (this.mapColumn.ActualWidth < 40)
            {
                this.mapColumn.MinWidth = 300;
                this.mapColumn.Width = new GridLength(350);
                this.alarmRow.Visibility = Visibility.Visible;
            }
            else
            {
                this.mapColumn.MinWidth = 0;
                this.mapColumn.Width = new GridLength(0);
                this.alarmRow.Visibility = Visibility.Collapsed;
            }
        }

        public void close_map()
        {
            this.mapColumn.MinWidth = 0;
            this.mapColumn.Width = new GridLength(0);
            this.alarmRow.Visibility = Visibility.Collapsed;
        }
        public void open_map()
        {
            this.mapColumn.MinWidth = 300;
            this.mapColumn.Width = new GridLength(350);
            this.alarmRow.Visibility = Visibility.Visible;
        }
        public void new_event_open(object Sender, RoutedEventArgs e)
        {
            // A circuit of -1 means no circuit chosen yet; new_event_add refuses to save until the
            // user picks one. Type 1 marks an event item.
            this.mainModelView.modalsManager.newItem = new TreeItem { circuit = -1, type = 1, toModify = false };
            this.mainModelView.modalsManager.newEvent = Visibility.Visible;
            Dialog.IsOpen = true;
        }

        public void mod_event_open(object Sender, RoutedEventArgs e)
        {
            // CommandParameter must be a boxed int holding the event id, otherwise the cast
            // throws.
            int eventId = (int)((MenuItem)Sender).CommandParameter;
            // The dialog edits a TreeItem copy built from the stored event, flagged toModify so
            // new_event_add takes the update path.
            this.mainModelView.modalsManager.newItem = new TreeItem(this.mainModelView.eventExplorerManager.getEvent(eventId));
            this.mainModelView.modalsManager.newItem.toModify = true;
            this.mainModelView.modalsManager.newEvent = Visibility.Visible;
            Dialog.IsOpen = true;
        }

        public void new_event_add(object Sender, RoutedEventArgs e)
        {   
            // Both paths require a non-null name and a circuit above -1; if either is missing the
            // dialog stays open and nothing is stored.
            if (!this.mainModelView.modalsManager.newItem.toModify)
            {
                if (this.mainModelView.modalsManager.newItem.name != null && this.mainModelView.modalsManager.newItem.circuit > -1)
                {
                    Dialog.IsOpen = false;
                    int id = this.mainModelView.eventExplorerManager.AddEvent(this.mainModelView.modalsManager.newItem.name, this.mainModelView.modalsManager.newItem.circuit);
                    // AddEvent returns -1 when no event is created, in which case nothing is
                    // selected.
                    if (id > -1)
                        this.mainModelView.eventExplorerManager.getEvent(id).isSelected = true;
                }
            } else
            {
                if (this.mainModelView.modalsManager.newItem.name != null && this.mainModelView.modalsManager.newItem.circuit > -1)
                {
                    Dialog.IsOpen = false;
                    // Updates the existing event by the id carried in newItem, then selects it in
                    // the tree.
                    this.mainModelView.eventExplorerManager.ModEvent(this.mainModelView.modalsManager.newItem.name, this.mainModelView.modalsManager.newItem.circuit, this.mainModelView.modalsManager.newItem.id);
                    this.mainModelView.eventExplorerManager.getEvent(this.mainModelView.modalsManager.newItem.id).isSelected = true;
                }
            }

        }

        public void HideToolTip(object Sender, MouseEventArgs e)
        {
            ((CartesianChart)Sender).HideTooltip();
        }

        public void new_event_cancel(object Sender, RoutedEventArgs e)
        {
            Dialog.IsOpen = false;
        }

        public void new_session_open(object Sender, RoutedEventArgs e)
        {
            // Type 2 marks a session; its parent is the event id taken from the menu item's
            // CommandParameter.
            this.mainModelView.modalsManager.newItem = new TreeItem { type = 2, parent = (int)((MenuItem)Sender).CommandParameter };
            this.mainModelView.modalsManager.newSession = Visibility.Visible;
            Dialog.IsOpen = true;
        }

        public void mod_session_open(object Sender, RoutedEventArgs e)
        {
            int sessionId = (int)((MenuItem)Sender).CommandParameter;
            // Builds an editable copy of the stored session and flags it toModify, so
            // new_session_add takes the update path.
            this.mainModelView.modalsManager.newItem = new TreeItem(this.mainModelView.eventExplorerManager.getSession(sessionId));
            this.mainModelView.modalsManager.newItem.toModify = true;
            this.mainModelView.modalsManager.newSession = Visibility.Visible;
            Dialog.IsOpen = true;
        }
        public void new_session_add(object Sender, RoutedEventArgs e)
        {
            // Only a non-null name is required for sessions. After saving, the parent event is
            // looked up in tree by id and expanded, and the new or edited session is selected.
            if (!this.mainModelView.modalsManager.newItem.toModify)
            {
                if (this.mainModelView.modalsManager.newItem.name != null)
                {
                    // A returned id of -1 means no session was created, so selection is skipped
                    // for it while the parent still gets expanded.
                    int id = this.mainModelView.eventExplorerManager.AddSession(this.mainModelView.modalsManager.newItem.name, this.mainModelView.modalsManager.newItem.parent);
                    Dialog.IsOpen = false;
                    this.mainModelView.eventExplorerManager.tree.Find(x => x.id == this.mainModelView.modalsManager.newItem.parent).isExpanded = true;
                    if (id > -1)
                        this.mainModelView.eventExplorerManager.getSession(id).isSelected = true;
                }
            }
            else
            {
                if (this.mainModelView.modalsManager.newItem.name != null)
                {
                    this.mainModelView.eventExplorerManager.ModSession(this.mainModelView.modalsManager.newItem.name, this.mainModelView.modalsManager.newItem.parent, this.mainModelView.modalsManager.newItem.id);
                    Dialog.IsOpen = false;
                    this.mainModelView.eventExplorerManager.tree.Find(x => x.id == this.mainModelView.modalsManager.newItem.parent).isExpanded = true;
                    this.mainModelView.eventExplorerManager.getSession(this.mainModelView.modalsManager.newItem.id).isSelected = true;
                }
            }
        }


        public void new_run_add(object Sender, RoutedEventArgs e)
        {
            // Called on the UI thread, Dispatcher.Invoke runs the delegate at once, so the spinner
            // flag is set and the tabs are collapsed, the UI thread sleeps for 400 ms, and the
            // tabs are shown again.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.mainModelView.receiverManager.spinner = Visibility.Visible;
                this.Tabs.Visibility = Visibility.Collapsed;
                Thread.Sleep(400);
                this.Tabs.Visibility = Visibility.Visible;
            }));

            // Type 3 marks a run; the parent is the session id from CommandParameter and the name
            // starts as "Run_".
            this.mainModelView.modalsManager.newItem = new TreeItem { type = 3, parent = (int)((MenuItem)Sender).CommandParameter, name = "Run_" };
            int id = this.mainModelView.eventExplorerManager.AddRun(this.mainModelView.modalsManager.newItem.parent);
            Dialog.IsOpen = false;

            // The new run's session and that session's event are fetched from the parent ids so
            // the whole branch can be expanded down to the new run.
            var session = this.mainModelView.eventExplorerManager.getSession(this.mainModelView.modalsManager.newItem.parent);
            var evn = this.mainModelView.eventExplorerManager.getEvent(session.parent);
            session.isExpanded = true;
            evn.isExpanded = true;
            var run = this.mainModelView.eventExplorerManager.getRun(id);
            run.isExpanded = true;
            // newItem is cleared because runs are added without a dialog.
            mainModelView.modalsManager.newItem = null;
            // A capture starts only if none is running: connect, raise the capturing flag, then
            // start capturing into the new event, session and run and show the map. While a
            // capture is running, the run is only added to the tree.
            if (!this.mainModelView.receiverManager.isCapturing)
            {
                this.mainModelView.receiverManager.Connect();
                this.mainModelView.receiverManager.isCapturing = true;
                this.mainModelView.receiverManager.StartCapture(evn, session, run);
                this.open_map();
            }

        }

        public void delete_run(object Sender, RoutedEventArgs e)
        {
            // Each delete handler resolves the id from CommandParameter to the stored item and
            // hands it to the matching Remove call, with no confirmation step.
            int runId = (int)((MenuItem)Sender).CommandParameter;
            var run = this.mainModelView.eventExplorerManager.getRun(runId);

            this.mainModelView.eventExplorerManager.RemoveRun(run);
        }

        public void delete_session(object Sender, RoutedEventArgs e)
        {
            int sessionId = (int)((MenuItem)Sender).CommandParameter;
            var session = this.mainModelView.eventExplorerManager.getSession(sessionId);
            this.mainModelView.eventExplorerManager.RemoveSession(session);
        }

        public void delete_event(object Sender, RoutedEventArgs e)
        {
            int eventId = (int)((MenuItem)Sender).CommandParameter;
            var evn = this.mainModelView.eventExplorerManager.getEvent(eventId);
            this.mainModelView.eventExplorerManager.RemoveEvent(evn);
        }

        /// <summary>
        /// Overloads that let the XAML wire these actions to buttons; both forward to the
        /// parameterless versions below.
        /// </summary>
        void disconnect(object Sender, RoutedEventArgs e)
        {
            this.disconnect();
        }

        void close_consulting(object Sender, RoutedEventArgs e)
        {
            this.close_consulting();
        }

        /// <summary>
        /// Hides the map, brings back the event list and, on the dispatcher, hides the tabs and
        /// clears the capturing, receiving and consulting flags together.
        /// </summary>
        void disconnect()
        {
            this.close_map();
            this.open_event_list();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.Tabs.Visibility = Visibility.Collapsed;
                this.mainModelView.receiverManager.isCapturing = false;
                this.mainModelView.receiverManager.isReceiving = false;
                this.mainModelView.receiverManager.isConsulting = false;
            }));


        }

        /// <summary>
        /// Lighter than disconnect: only isConsulting is cleared, so capturing and receiving state
        /// stays as it was.
        /// </summary>
        void close_consulting()
        {
            this.close_map();
            this.open_event_list();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.Tabs.Visibility = Visibility.Collapsed;
                this.mainModelView.receiverManager.isConsulting = false;
            }));


        }

        public void open_lap(object Sender, RoutedEventArgs e)
        {

            // Playback offset goes back to zero before the replay opens.
            this.mainModelView.receiverManager.viewConfig.offset = 0;
            // Same inline spinner, collapse, 400 ms sleep and re-show sequence as new_run_add.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.mainModelView.receiverManager.spinner = Visibility.Visible;
                this.Tabs.Visibility = Visibility.Collapsed;
                Thread.Sleep(400);
                this.Tabs.Visibility = Visibility.Visible;
            }));

            // Walks from the lap to its run, session and event through each item's parent id,
            // expands and selects the branch, then opens the replay for that lap and shows the
            // map.
            int lapId = (int)((MenuItem)Sender).CommandParameter;
            var lap = this.mainModelView.eventExplorerManager.getLap(lapId);
            var run = this.mainModelView.eventExplorerManager.getRun(lap.parent);
            var session = this.mainModelView.eventExplorerManager.getSession(run.parent);
            var evnt = this.mainModelView.eventExplorerManager.getEvent(session.parent);
            session.isExpanded = true;
            evnt.isExpanded = true;
            run.isSelected = true;
            lap.isSelected = true;
            this.mainModelView.modalsManager.newItem = null;
            this.mainModelView.receiverManager.OpenLapCapture(evnt, session, run, lap);
            this.open_map();

        }

        /// <summary>
        /// Same steps as open_lap one level up: the offset is reset after the spinner sequence
        /// here, and only the run is selected before OpenRunCapture.
        /// </summary>
        public void open_run(object Sender, RoutedEventArgs e)
        {

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.mainModelView.receiverManager.spinner = Visibility.Visible;
                this.Tabs.Visibility = Visibility.Collapsed;
                Thread.Sleep(400);
                this.Tabs.Visibility = Visibility.Visible;
            }));

            this.mainModelView.receiverManager.viewConfig.offset = 0;
            int runId = (int)((MenuItem)Sender).CommandParameter;
            var run = this.mainModelView.eventExplorerManager.getRun(runId);
            var session = this.mainModelView.eventExplorerManager.getSession(run.parent);
            var evnt = this.mainModelView.eventExplorerManager.getEvent(session.parent);
            session.isExpanded = true;
            evnt.isExpanded = true;
            run.isSelected = true;
            this.mainModelView.modalsManager.newItem = null;
            this.mainModelView.receiverManager.OpenRunCapture(evnt, session, run);
            this.open_map();

        }

        /// <summary>
        /// Session-level replay: expands the session and its event, clears newItem, opens the
        /// session capture and shows the map; nothing is marked selected.
        /// </summary>
        public void open_session(object Sender, RoutedEventArgs e)
        {

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.mainModelView.receiverManager.spinner = Visibility.Visible;
                this.Tabs.Visibility = Visibility.Collapsed;
                Thread.Sleep(400);
                this.Tabs.Visibility = Visibility.Visible;
            }));
            this.mainModelView.receiverManager.viewConfig.offset = 0;
            int sessionId = (int)((MenuItem)Sender).CommandParameter;
            var session = this.mainModelView.eventExplorerManager.getSession(sessionId);
            var evnt = this.mainModelView.eventExplorerManager.getEvent(session.parent);
            session.isExpanded = true;
            evnt.isExpanded = true;
            this.mainModelView.modalsManager.newItem = null;
            this.mainModelView.receiverManager.OpenSessionCapture(evnt, session);
            this.open_map();
        }

        void ckeckTimes(Object sender, DataGridRowEventArgs e)
        {
            Object item = ((DataGrid)sender).Items;
        }

        /// <summary>
        /// Returns playback to offset zero, the value frw30_btn never goes past, and resets
        /// resynkTimer, then asks the bindings to refresh viewData.
        /// </summary>
        public void resync_btn(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.receiverManager.resynkTimer = 0;
            this.mainModelView.receiverManager.viewConfig.offset = 0;
            this.mainModelView.receiverManager.PublicNotify("viewData");
        }

        /// <summary>
        /// Moves the offset back by 30 times the matrix frequency, with no lower limit; nothing
        /// happens without a matrix except the timer reset.
        /// </summary>
        public void rew30_btn(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.receiverManager.resynkTimer = 0;
            if (this.mainModelView.receiverManager.matrix != null)
            {
                this.mainModelView.receiverManager.viewConfig.offset = this.mainModelView.receiverManager.viewConfig.offset - (30 * this.mainModelView.receiverManager.matrix.config.freq);
                this.mainModelView.receiverManager.PublicNotify("viewData");
            }
        }
        public void frw30_btn(object Sender, RoutedEventArgs e)
        {
            this.mainModelView.receiverManager.resynkTimer = 0;
            if (this.mainModelView.receiverManager.matrix != null)
            {
                // Moving forward is capped at zero. With a frequency of 100, an offset of -5000
                // becomes -2000, while -2000 would reach +1000 and is clamped to 0.
                if ((this.mainModelView.receiverManager.viewConfig.offset + (30 * this.mainModelView.receiverManager.matrix.config.freq)) > 0)
                {
                    this.mainModelView.receiverManager.viewConfig.offset = 0;
                }
                else
                {
                    this.mainModelView.receiverManager.viewConfig.offset = this.mainModelView.receiverManager.viewConfig.offset + (30 * this.mainModelView.receiverManager.matrix.config.freq);
                }

                this.mainModelView.receiverManager.PublicNotify("viewData");
            }
        }




        /// <summary>
        /// Sector grids pin their first three columns at 33, 26 and 28 px (87 in total) and share
        /// the rest of the width; Lap grids pin the first at 35 px. For example, 600 px of usable
        /// width over six Sector columns gives (600 - 87) / 3 = 171 px to each of the last three.
        /// </summary>
        void grid_auto_size(object sender, EventArgs e)
        {
            var grid = sender as DataGrid;
            // The vertical scrollbar width is taken off so the shared columns fit next to it.
            double width = grid.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            if (grid.Name.Contains("Sector"))
            {
                if(grid.Columns.Count > 0)
                {
                    grid.Columns[0].Width = 33;
                    grid.Columns[1].Width = 26;
                    grid.Columns[2].Width = 28;

                    for (int i = 3; i < grid.Columns.Count; i++)
                    {
                        grid.Columns[i].Width = new DataGridLength((width - 87) / Convert.ToDouble(grid.Columns.Count - 3));

                        // Minimum widths stop narrow windows from squeezing the shared columns
                        // below 50 px (Sector) or 70 px (Lap).
                        grid.Columns[i].MinWidth = 50;
                    }
                }
                
            } else if (grid.Name.Contains("Lap"))
            {   
                if(grid.Columns.Count > 0)
                {   
                    grid.Columns[0].Width = 35;

                    for (int i = 1; i < grid.Columns.Count; i++)
                    {
                        grid.Columns[i].Width = new DataGridLength((width - 35) / Convert.ToDouble(grid.Columns.Count - 1));

                        grid.Columns[i].MinWidth = 70;
                    }
                }
            }

            // After sizing, the last row is selected and scrolled into view, so a growing grid
            // follows its newest entry.
            if (grid.Items.Count > 0)
            {
                grid.SelectedIndex = grid.Items.Count - 1;
                grid.ScrollIntoView(grid.SelectedItem);
            }
        }


        /// <summary>
        /// The first two columns are fixed at 40 and 70 px (110 in total), and each remaining
        /// column gets an equal share clamped to 50–70 px. For example, 500 px over six columns
        /// gives (500 - 110) / 4 = 97.5, clamped to 70.
        /// </summary>
        void grid_auto_size_2(object sender, EventArgs e)
        {
            var grid = sender as DataGrid;
            double width = grid.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            if (grid.Columns.Count > 0)
            {
                grid.Columns[0].Width = 40;
                grid.Columns[1].Width = 70;

                for (int i = 2; i < grid.Columns.Count; i++)
                {
                    double value = (width - 110) / Convert.ToDouble(grid.Columns.Count - 2);
                    grid.Columns[i].Width = value > 70 ? 70 : value < 50 ? 50 : value;
                }
            }

            if (grid.Items.Count > 0)
            {
                grid.SelectedIndex = grid.Items.Count - 1;
                grid.ScrollIntoView(grid.SelectedItem);
            }
        }
        void grid_auto_size_header_2(object sender, EventArgs e)
        {
            try
            {
                var grid = sender as DataGrid;
                double width = grid.ActualWidth - SystemParameters.VerticalScrollBarWidth;

                // The report header has one grid column per report entry that is active and shows
                // at least one of min, max or avg, and each entry covers numberOfColumn
                // sub-columns; their sum is the number of equal units the width is shared among.
                double numberOfColumns = this.mainModelView.receiverManager.reportConfig.Where(rc => rc.active && (rc.min || rc.max || rc.avg)).Sum(c => c.numberOfColumn);

                if (grid.Columns.Count > 0)
                {
                    grid.Columns[0].Width = 110;

                    for (int i = 1; i < grid.Columns.Count; i++)
                    {
                        // Grid column i maps to the (i - 1)th qualifying entry, so the header's
                        // columns must follow the same order and filter as reportConfig.
                        double entryColumns = this.mainModelView.receiverManager.reportConfig.Where(rc => rc.active && (rc.min || rc.max || rc.avg)).ToArray()[i-1].numberOfColumn;
                        double value = (width - 110) / numberOfColumns;
                        // Each unit is clamped to 50–70 px and multiplied by the entry's span. For
                        // example, 710 px with entries spanning 2 and 3 gives (710 - 110) / 5 =
                        // 120, clamped to 70, so widths of 140 and 210.
                        grid.Columns[i].Width = entryColumns * (value > 70 ? 70 : value < 50 ? 50 : value);
                    }
                }

                if (grid.Items.Count > 0)
                {
                    grid.SelectedIndex = grid.Items.Count - 1;
                    grid.ScrollIntoView(grid.SelectedItem);
                }
            }
            catch
            {

            }
        }

        private void FixAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            string name = e.Column.Header.ToString();
            if (name.Contains("@@"))
                e.Column.Header = name.Split("@@")[1];
            else
                e.Column.Header = name;
        }

        void export(object Sender, RoutedEventArgs e)
        {
            // The laps and the lap report with its configuration are turned into DataTables by the
            // same converters the bindings use, and both tables go to Excels.export together with
            // the report configuration.
            TelemetryViewer.Managers.ToReportTable3 converterReport = new TelemetryViewer.Managers.ToReportTable3();
            TelemetryViewer.Managers.ToLapTable converterLap = new TelemetryViewer.Managers.ToLapTable();
            System.Data.DataTable report = (DataTable)converterReport.Convert(new object[] { this.mainModelView.receiverManager.lapsReport, this.mainModelView.receiverManager.reportConfig }, typeof(DataTable), null, null);
            Excels.export((DataTable)converterLap.Convert(this.mainModelView.receiverManager.laps, typeof(DataTable), null, null), report, this.mainModelView.receiverManager.reportConfig);
        }
    }
}
