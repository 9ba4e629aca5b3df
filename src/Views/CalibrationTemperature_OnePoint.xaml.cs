/*
 * Runs a one-point temperature calibration screen. Set writes At 1 and Bt 0 to the device through
 * CalibrationManager, sends the setpoint, and starts _waitTimer, which blinks a red wait label.
 * When the bound device reading in tbTempDevice1 equals the setpoint, the label turns green and
 * _settleTimer runs a single settling wait, after which the reference field and Ref open. Ref
 * stores the device and reference readings in the shared model, asks the manager to save them and
 * reopens Set. Reset stops both timers and returns the model and the controls to their start
 * state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using WelvaZa.EnviroCom.Common;

namespace WelvaZa.EnviroCom.Views
{
    public partial class CalibrationTemperature_OnePoint : UserControl
    {
        /// <summary>
        /// Ticks once a second while a Set is pending and toggles the status label's visibility, so
        /// the label blinks. It leaves the label alone while the label has no text.
        /// </summary>
        private DispatcherTimer _waitTimer;

        /// <summary>
        /// The settling wait after a match; Reset stops it.
        /// </summary>
        private DispatcherTimer _settleTimer;

        #region Constructors

        public CalibrationTemperature_OnePoint()
        {
            InitializeComponent();

            _waitTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _waitTimer.Tick += delegate(object s, EventArgs args)
            {
                if ((lblSetValueStatus.Content != null) && (lblSetValueStatus.Content.ToString().Length > 0))
                    lblSetValueStatus.Visibility = ((lblSetValueStatus.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible);
            };
        }
        #endregion

        /// <summary>
        /// Null when the DataContext is not a ViewModel.
        /// </summary>
        public ViewModel ViewModel => this.DataContext as ViewModel;

        /// <summary>
        /// Each access returns the shared CalibrationManager singleton, so this view reads and
        /// writes the one CalibrationModel and CalibrationData it holds.
        /// </summary>
        public CalibrationManager Manager => CalibrationManager.Instance;

        public void Reset()
        {
            // The timers stop first so that neither a pending settling tick nor a blink tick can
            // reopen the reference entry or show the label after the reset.
            _waitTimer.Stop();
            _settleTimer?.Stop();
            Manager.CalibrationModel.Temperature.Mode = TemperatureCalibrationMode.OnePoint;
            // 20 is the default setpoint that is pushed into tbTempSet1 below. The second point's
            // values are zeroed because this screen never writes them otherwise.
            Manager.CalibrationModel.Temperature.UserSet_1 = 20.0f;
            Manager.CalibrationModel.Temperature.DeviceMeasurement_1 = 0.0f;
            Manager.CalibrationModel.Temperature.ReferenceMeasurement_1 = 0.0f;
            Manager.CalibrationModel.Temperature.UserSet_2 = 0.0f;
            Manager.CalibrationModel.Temperature.DeviceMeasurement_2 = 0.0f;
            Manager.CalibrationModel.Temperature.ReferenceMeasurement_2 = 0.0f;
            btnSet1.IsEnabled = true;
            btnRef1.IsEnabled = false;
            tbTempSet1.IsEnabled = true;
            tbTempRef1.IsEnabled = false;
            tbTempSet1.Value = Convert.ToDecimal(Manager.CalibrationModel.Temperature.UserSet_1);
            // Setting this to 0 raises tbTempDevice1_ValueChanged. That handler only reacts if the
            // setpoint is also 0. SetCurrentValue keeps the box bound to MeasureTemp.
            tbTempDevice1.SetCurrentValue(Xceed.Wpf.Toolkit.DecimalUpDown.ValueProperty, Convert.ToDecimal(Manager.CalibrationModel.Temperature.DeviceMeasurement_1));
            tbTempRef1.Value = Convert.ToDecimal(Manager.CalibrationModel.Temperature.ReferenceMeasurement_1);
            lblSetValueStatus.Visibility = Visibility.Collapsed;
            lblSetValueStatus.Content = "";
        }

        #region Temperature One-Point

        private void btnSet1_Click(object sender, RoutedEventArgs e)
        {
            // send out the reference
            Manager.CalibrationModel.Temperature.UserSet_1 = Convert.ToSingle(tbTempSet1.Value ?? 0);
            // An empty field becomes 0. A setpoint of 0 or below sends nothing, leaves the device's
            // calibration as it is and leaves Set enabled.
            if (Manager.CalibrationModel.Temperature.UserSet_1 > 0)
            {
                // At and Bt are sent before the setpoint, so whatever coefficients the device held
                // are replaced before it is driven to the new temperature.
                Manager.CalibrationData.At = 1.0f;
                Manager.CalibrationData.Bt = 0.0f;
                Manager.SetCalibration();
                Manager.SetDeviceTemperature(Manager.CalibrationModel.Temperature.UserSet_1);
                btnSet1.IsEnabled = false;
                tbTempSet1.IsEnabled = false;
                lblSetValueStatus.Foreground = Brushes.Red;
                lblSetValueStatus.Content = "PLEASE WAIT...";
                lblSetValueStatus.Visibility = Visibility.Visible;
                _waitTimer.Start();
            }
        }

        private void btnRef1_Click(object sender, RoutedEventArgs e)
        {
            // Empty boxes are stored as 0. The device box stays bound, so it holds whatever
            // reading is current at the click, not only the one that matched.
            Manager.CalibrationModel.Temperature.DeviceMeasurement_1 = Convert.ToSingle(tbTempDevice1.Value ?? 0);
            Manager.CalibrationModel.Temperature.ReferenceMeasurement_1 = Convert.ToSingle(tbTempRef1.Value ?? 0);
            btnSet1.IsEnabled = true;
            btnRef1.IsEnabled = false;
            tbTempSet1.IsEnabled = true;
            tbTempRef1.IsEnabled = false;
            // Set is open again by this point, so another one-point run can start after the save.
            Manager.SaveTemperatureCalibration();
        }

        private void tbTempDevice1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Either box may be empty (Value null), and then no match is tested. Decimal equality
            // ignores scale: with setpoint 20, a reading of 19.9 does nothing and a reading of
            // 20.0 matches.
            if (tbTempDevice1.Value != null)
            {
                if (tbTempSet1.Value != null)
                {
                    if (tbTempDevice1.Value.Value == tbTempSet1.Value.Value)
                    {
                        lblSetValueStatus.Foreground = Brushes.Green;
                        // The label turns green at once, but the reference entry only opens after
                        // this 300 s (5 min) settling wait. A later match while it runs starts no
                        // second wait.
                        if (_settleTimer != null && _settleTimer.IsEnabled)
                            return;
                        // The timer starts before its Tick handler is attached. This handler runs
                        // on the UI thread, and the first tick cannot be dispatched until this
                        // method returns.
                        DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ViewModel.TEMPERATURE_STABILIZATION_TIMEOUT) };
                        _settleTimer = timer;
                        timer.Start();
                        timer.Tick += delegate (Object s, EventArgs args)
                        {
                            // Stopping makes the settling wait fire once. Stopping _waitTimer ends
                            // the blinking before the label is hidden and cleared.
                            timer.Stop();
                            _waitTimer.Stop();
                            lblSetValueStatus.Visibility = Visibility.Collapsed;
                            lblSetValueStatus.Content = "";
                            btnRef1.IsEnabled = true;
                            tbTempRef1.IsEnabled = true;
                        };
                    }
                }
            }
        }

        #endregion
    }
}
