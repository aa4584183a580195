/*
 * Constructs each manager once and passes earlier ones into later constructors: Map takes Domains,
 * Receiver takes the notifier, EventExplorer, Map and Matrices, and License takes Modals.
 */
using MaterialDesignThemes.Wpf;
using TelemetryViewer.Managers;
using ToastNotifications;

namespace TelemetryManager.ViewModel
{
    /// <summary>
    /// The window's DataContext: creates the managers and joins them. Domains and Matrices ask the
    /// server for circuits and matrices once, here.
    /// </summary>
    class MainViewModel
    {
        public Modals modalsManager { get; set; }
        public Users userManager { get; set; }
        public EventExplorer eventExplorerManager { get; set; }
        public Domains domainsManager { get; set; }
        public Matrices matricesManager { get; set; }
        public Map mapManager { get; set; }
        public Receiver receiverManager { get; set; }
        public License licenseManager { get; set; }

        public MainViewModel(Notifier notifier, DialogHost dialog)
        {
            modalsManager = new Modals();
            userManager = new Users(notifier, dialog);
            eventExplorerManager = new EventExplorer();
            domainsManager = new Domains();
            // init runs before Map is built, so Map receives a Domains that is already
            // initialised.
            domainsManager.init();
            matricesManager = new Matrices();
            matricesManager.init();
            mapManager = new Map(domainsManager);
            // Every manager Receiver takes must already exist; built earlier, it would receive
            // null properties.
            receiverManager = new Receiver(notifier, eventExplorerManager, mapManager, matricesManager);
            licenseManager = new License(modalsManager);
        }
    }
}
