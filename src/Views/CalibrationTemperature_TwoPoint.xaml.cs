/*
 * Runs a two-point temperature calibration screen whose enable states lead through Set 1,
 * settling, Ref 1, then Set 2, settling, Ref 2. Set 1 writes At 1 and Bt 0 to the device and sends
 * setpoint 1. Set 2 sends only setpoint 2. Each point has its own status label and its own
 * settling timer, which starts when the bound device reading equals that point's setpoint. One
 * 1-second _waitTimer blinks whichever label is active. Readings go into the shared
 * CalibrationManager model and are saved only by Ref 2. Reset stops every timer and restores the
 * start values and enable states.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using WelvaZa.EnviroCom.Common;

namespace WelvaZa.EnviroCom.Views
{
    public partial class CalibrationTemperature_TwoPoint : UserControl
    {
        /// <summary>
        /// Shared by both points. Each tick toggles label 1 if it has text and otherwise label 2,
        /// so label 2 cannot blink while label 1 still holds text.
        /// </summary>
        private DispatcherTimer _waitTimer;

        /// <summary>
        /// The settling waits after a match at point 1 and point 2; Reset stops them.
        /// </summary>
        private DispatcherTimer _settleTimer1;
        private DispatcherTimer _settleTimer2;

        #region Constructors

        public CalibrationTemperature_TwoPoint()
        {
            InitializeComponent();

            _waitTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _waitTimer.Tick += delegate(object s, EventArgs args)
            {
                if ((lblSetValueStatus1.Content != null) && (lblSetValueStatus1.Content.ToString().Length > 0))
                    lblSetValueStatus1.Visibility = (lblSetValueStatus1.Visibility == Visibility.Visible)
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                else if ((lblSetValueStatus2.Content != null) && (lblSetValueStatus2.Content.ToString().Length > 0))
                    lblSetValueStatus2.Visibility = (lblSetValueStatus2.Visibility == Visibility.Visible)
                        ? Visibility.Collapsed
                        : Visibility.Visible;
            };
        }

        #endregion

        /// <summary>
        /// Null when the DataContext is not a ViewModel.
        /// </summary>
        public ViewModel ViewModel => this.DataContext as ViewModel;

        /// <summary>
        /// Each access returns the shared CalibrationManager singleton, so both points work on the
        /// same CalibrationModel and CalibrationData.
        /// </summary>
        public CalibrationManager Manager => CalibrationManager.Instance;

        public void Reset()
        {
            // The timers stop first so that no pending settling or blink tick can reopen a
            // reference entry or show a label after the reset.
            _waitTimer.Stop();
            _settleTimer1?.Stop();
            _settleTimer2?.Stop();
            Manager.CalibrationModel.Temperature.Mode = TemperatureCalibrationMode.TwoPoint;
            Manager.CalibrationModel.Temperature.UserSet_1 = 20.0f;
            Manager.CalibrationModel.Temperature.DeviceMeasurement_1 = 0.0f;
            Manager.CalibrationModel.Temperature.ReferenceMeasurement_1 = 0.0f;
            // The default setpoints are 20 for point 1 and 40 for point 2. Both are pushed into
            // the setpoint boxes below.
            Manager.CalibrationModel.Temperature.UserSet_2 = 40.0f;
            Manager.CalibrationModel.Temperature.DeviceMeasurement_2 = 0.0f;
            Manager.CalibrationModel.Temperature.ReferenceMeasurement_2 = 0.0f;
            // Only point 1's Set button and setpoint box start open. Point 2's Set stays closed
            // until Ref 1 is clicked.
            btnSet1.IsEnabled = true;
            btnRef1.IsEnabled = false;
            btnSet2.IsEnabled = false;
            btnRef2.IsEnabled = false;
            tbTempSet1.IsEnabled = true;
            tbTempRef1.IsEnabled = false;
            tbTempSet2.IsEnabled = false;
            tbTempRef2.IsEnabled = false;
            tbTempSet1.Value = Convert.ToDecimal(Manager.CalibrationModel.Temperature.UserSet_1);
            // Setting this to 0 raises tbTempDevice1_ValueChanged. It only reacts if setpoint 1 is
            // also 0. SetCurrentValue keeps both device boxes bound to MeasureTemp.
            tbTempDevice1.SetCurrentValue(Xceed.Wpf.Toolkit.DecimalUpDown.ValueProperty, Convert.ToDecimal(Manager.CalibrationModel.Temperature.DeviceMeasurement_1));
            tbTempRef1.Value = Convert.ToDecimal(Manager.CalibrationModel.Temperature.ReferenceMeasurement_1);
            tbTempSet2.Value = Convert.ToDecimal(Manager.CalibrationModel.Temperature.UserSet_2);
            // This raises tbTempDevice2_ValueChanged in the same way as point 1. tbTempSet2
            // already holds 40 from the line above, so the 0 here does not match.
            tbTempDevice2.SetCurrentValue(Xceed.Wpf.Toolkit.DecimalUpDown.ValueProperty, Convert.ToDecimal(Manager.CalibrationModel.Temperature.DeviceMeasurement_2));
            tbTempRef2.Value = Convert.ToDecimal(Manager.CalibrationModel.Temperature.ReferenceMeasurement_2);
            lblSetValueStatus1.Visibility = Visibility.Collapsed;
            lblSetValueStatus2.Visibility = Visibility.Collapsed;
            lblSetValueStatus1.Content = "";
            lblSetValueStatus2.Content = "";
        }

        #region Temperature Two-Point

        private void btnSet1_Click(object sender, RoutedEventArgs e)
        {
            // send out the reference
            Manager.CalibrationModel.Temperature.UserSet_1 = Convert.ToSingle(tbTempSet1.Value ?? 0);
            // An empty field becomes 0. A setpoint of 0 or below sends nothing, leaves the device's
            // calibration as it is and leaves Set enabled.
            if (Manager.CalibrationModel.Temperature.UserSet_1 > 0)
            {
                // At and Bt are sent before setpoint 1, so whatever coefficients the device held
                // are replaced before the first point is driven.
                Manager.CalibrationData.At = 1.0f;
                Manager.CalibrationData.Bt = 0.0f;
                Manager.SetCalibration();
                Manager.SetDeviceTemperature(Manager.CalibrationModel.Temperature.UserSet_1);
                btnSet1.IsEnabled = false;
                tbTempSet1.IsEnabled = false;
                lblSetValueStatus1.Foreground = Brushes.Red;
                lblSetValueStatus1.Content = "PLEASE WAIT...";
                lblSetValueStatus1.Visibility = Visibility.Visible;
                _waitTimer.Start();
            }
        }

        private void btnRef1_Click(object sender, RoutedEventArgs e)
        {
            // Empty boxes are stored as 0. Nothing is saved yet. Closing Ref 1 and opening Set 2
            // moves the sequence on to the second point.
            Manager.CalibrationModel.Temperature.DeviceMeasurement_1 = Convert.ToSingle(tbTempDevice1.Value ?? 0);
            Manager.CalibrationModel.Temperature.ReferenceMeasurement_1 = Convert.ToSingle(tbTempRef1.Value ?? 0);
            btnRef1.IsEnabled = false;
            tbTempRef1.IsEnabled = false;
            btnSet2.IsEnabled = true;
            tbTempSet2.IsEnabled = true;
        }

        private void btnSet2_Click(object sender, RoutedEventArgs e)
        {
            // send out the device reference
            Manager.CalibrationModel.Temperature.UserSet_2 = Convert.ToSingle(tbTempSet2.Value ?? 0);
            // As with Set 1, an empty field becomes 0, and a setpoint of 0 or below sends nothing
            // and leaves Set 2 enabled. The At and Bt sent by Set 1 are not sent again here.
            if (Manager.CalibrationModel.Temperature.UserSet_2 > 0)
            {
                Manager.SetDeviceTemperature(Manager.CalibrationModel.Temperature.UserSet_2);
                btnSet2.IsEnabled = false;
                tbTempSet2.IsEnabled = false;
                lblSetValueStatus2.Foreground = Brushes.Red;
                lblSetValueStatus2.Content = "PLEASE WAIT...";
                lblSetValueStatus2.Visibility = Visibility.Visible;
                _waitTimer.Start();
            }
        }

        private void btnRef2_Click(object sender, RoutedEventArgs e)
        {
            // This is the only save in two-point mode. No Set button reopens afterwards, so only
            // Reset reopens Set 1 for another run.
            Manager.CalibrationModel.Temperature.DeviceMeasurement_2 = Convert.ToSingle(tbTempDevice2.Value ?? 0);
            Manager.CalibrationModel.Temperature.ReferenceMeasurement_2 = Convert.ToSingle(tbTempRef2.Value ?? 0);
            btnRef2.IsEnabled = false;
            tbTempRef2.IsEnabled = false;
            Manager.SaveTemperatureCalibration();
        }

        private void tbTempDevice1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Either box may be empty, and then no match is tested. With setpoint 1 at 20, a
            // reading of 20.00 matches because decimal equality ignores scale.
            if (tbTempDevice1.Value != null)
            {
                if (tbTempSet1.Value != null)
                {
                    if (tbTempDevice1.Value.Value == tbTempSet1.Value.Value)
                    {
                        lblSetValueStatus1.Foreground = Brushes.Green;
                        // After a match, point 1 waits 300 s (5 min) before its reference entry
                        // opens. A later match while it waits starts no second wait.
                        if (_settleTimer1 != null && _settleTimer1.IsEnabled)
                            return;
                        // The timer starts before its Tick handler is attached. The handler runs
                        // on the UI thread, so no tick can be dispatched until this method
                        // returns.
                        DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ViewModel.TEMPERATURE_STABILIZATION_TIMEOUT) };
                        _settleTimer1 = timer;
                        timer.Start();
                        timer.Tick += delegate (Object s, EventArgs args)
                        {
                            timer.Stop();
                            // Stopping the shared blink timer also ends any blinking. Label 1 is
                            // then hidden and cleared, so a later Set 2 restarts the timer for
                            // label 2 alone.
                            _waitTimer.Stop();
                            lblSetValueStatus1.Visibility = Visibility.Collapsed;
                            lblSetValueStatus1.Content = "";
                            btnRef1.IsEnabled = true;
                            tbTempRef1.IsEnabled = true;
                        };
                    }
                }
            }
        }

        private void tbTempDevice2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Mirrors the point 1 handler using point 2's boxes, label, timer and controls. With
            // setpoint 2 at 40, a reading of 40.0 matches.
            if (tbTempDevice2.Value != null)
            {
                if (tbTempSet2.Value != null)
                {
                    if (tbTempDevice2.Value.Value == tbTempSet2.Value.Value)
                    {
                        lblSetValueStatus2.Foreground = Brushes.Green;
                        // After a match, point 2 waits 300 s (5 min) before its reference entry
                        // opens. A later match while it waits starts no second wait.
                        if (_settleTimer2 != null && _settleTimer2.IsEnabled)
                            return;
                        DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ViewModel.TEMPERATURE_STABILIZATION_TIMEOUT) };
                        _settleTimer2 = timer;
                        timer.Start();
                        timer.Tick += delegate (Object s, EventArgs args)
                        {
                            // Stopping makes point 2's settling wait fire once. It also stops the
                            // shared blink timer before label 2 is hidden and cleared.
                            timer.Stop();
                            _waitTimer.Stop();
                            lblSetValueStatus2.Visibility = Visibility.Collapsed;
                            lblSetValueStatus2.Content = "";
                            btnRef2.IsEnabled = true;
                            tbTempRef2.IsEnabled = true;
                        };
                    }
                }
            }
        }

        #endregion
    }
}
