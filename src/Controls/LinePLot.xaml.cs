/*
 * A WPF user control for a line plot that exposes its chart configuration, series list and scroll
 * range as dependency properties and also raises PropertyChanged when those wrappers are set. The
 * constructor binds the XAML content to this instance, so bindings inside the control reach these
 * properties and the label formatters it builds.
 */
using System;
using LiveCharts;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TelemetryViewer.Managers;
using TelemetryViewer.Models;
using LiveCharts.Charts;

namespace TelemetryViewer.Controls {
    /// <summary>
    /// Logique d'interaction pour LinePLot.xaml
    /// </summary>
    public partial class LinePLot : UserControl, INotifyPropertyChanged {
        // event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's name, for example "Data". With no
        /// subscribers the event is skipped.
        /// </summary>
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "") {
            if (PropertyChanged != null) {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

       
        /// <summary>
        /// Bindings write through SetValue directly and skip the CLR wrapper, so PropertyChanged
        /// fires only when the wrapper setter is called from code.
        /// </summary>
        public static readonly DependencyProperty cConf = DependencyProperty.Register("ChartConfig", typeof(ChartConfig), typeof(LinePLot));
        public ChartConfig ChartConfig {
            get { return (ChartConfig)GetValue(cConf); }
            set { SetValue(cConf, value); NotifyPropertyChanged(); }
        }

        public static readonly DependencyProperty DataProp = DependencyProperty.Register("Data", typeof(List<Serie>), typeof(LinePLot));
        public List<Serie> Data {
            get { return (List<Serie>)GetValue(DataProp); }
            set { SetValue(DataProp, value); NotifyPropertyChanged(); }
        }

        public static readonly DependencyProperty To = DependencyProperty.Register("ScrollTo", typeof(Double), typeof(LinePLot));
        public double ScrollTo {
            get { return (double)GetValue(To); }
            set { SetValue(To, value); NotifyPropertyChanged(); }
        }

        public static readonly DependencyProperty From = DependencyProperty.Register("ScrollFrom", typeof(Double), typeof(LinePLot));
        public Double ScrollFrom {
            get { return (double)GetValue(From); }
            set { SetValue(From, value); NotifyPropertyChanged(); }
        }

       

        public Func<double, string> mbFormatter { get; set; }
        public Func<double, string> lbFormatter { get; set; }

        public Func<double, string> LeftAxeFormatter { get; set; }
        public Func<double, string> RightAxeFormatter { get; set; }
        public Func<double, string> timeFormatter { get; set; }
        public Func<double, string> timeSigneFormatter { get; set; }
        public LinePLot() {
            // The DataContext is set on the inner content, not the control, so a parent's
            // DataContext still applies to bindings placed on this control.
            this.InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;

            // Time formatter converter and user for the X axis
            // to display TIME 
            timeFormatter = val => (String)new TimeFormat().Convert(val, typeof(string), null, null);

            // Each call creates a new converter instance.
            timeSigneFormatter = val => (String)new TimeSignFormat().Convert(val, typeof(string), null, null);


            //Here we're setting the Formatters:
            //- LeftAxeFormatter & RightAxeFormatter: Used to truncate the Y fonts to make them less bulky and easy to read.


            mbFormatter = val => { return val.ToString("0.0#") + " "; };
            // Always yields one space, so these labels keep their spacing but show no number.
            lbFormatter = val => { return " "; };
            // Non-breaking spaces keep the padding from collapsing. For example, 1234 gives
            // "1.2k", 42 gives "42" padded to five characters, and 5 or any negative value goes
            // through the under-10 branch to six characters.
            LeftAxeFormatter = val => { return val > 999 ? ((val / 1000).ToString("0.#") + "k").PadLeft(4, '\u00A0') : (val < 10 ? val.ToString("0.#").PadLeft(6, '\u00A0') : val.ToString("0.#")).PadLeft(5, '\u00A0'); };
            // This mirrors the left formatter but pads on the right.
            RightAxeFormatter = val => { return val > 999 ? ((val / 1000).ToString("0.#") + "k").PadRight(4, '\u00A0') : (val < 10 ? val.ToString("0.#").PadRight(6, '\u00A0') : val.ToString("0.#")).PadRight(5, '\u00A0'); };

        }

        /// <summary>
        /// The sender must be a LiveCharts.Wpf CartesianChart, or the "as" cast yields null.
        /// </summary>
        public void HideToolTip(object Sender, System.Windows.Input.MouseEventArgs e) {
            (Sender as LiveCharts.Wpf.CartesianChart).HideTooltip();
        }

    }
}
