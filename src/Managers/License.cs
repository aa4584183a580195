using System;
using System.Windows;
using System.Windows.Input;

namespace TelemetryViewer.Managers
{
    /// <summary>
    /// The licence panel's manager. The panel's Continue button binds to it as its command: it
    /// shows the login panel in the window's dialog host. It checks no key and asks no server.
    /// </summary>
    class License : ICommand
    {
        Modals modalsManager;
        public MaterialDesignThemes.Wpf.DialogHost Dialog { get; set; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public License(Modals modals)
        {
            modalsManager = modals;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            modalsManager.login = Visibility.Visible;
            Dialog.IsOpen = true;
        }
    }
}
