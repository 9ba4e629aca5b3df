/*
 * Runs a two-step rotation calibration that computes new Ahs and Bhs coefficients from two
 * measured points. Each Set button applies a positive speed, keeps it in the model and unlocks the
 * next step. The offset spinners push each Bhs edit through SetCalibration while a run is active.
 * Calculate turns both offsets from the initial Bhs, together with the stored speeds, into new
 * coefficients, sends them and resets.
 */
using WelvaZa.EnviroCom.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Views
{
    /// <summary>
    /// Interaction logic for CalibrationRotation_TwoPoint.xaml
    /// </summary>
    public partial class CalibrationRotation_TwoPoint : UserControl
    {
        public ViewModel ViewModel
        {
            get
            {
                return this.DataContext as ViewModel;
            }
        }

        public CalibrationManager Manager
        {
            get
            {
                return CalibrationManager.Instance;
            }
        }

        /// <summary>
        /// Set by a successful step 1 and cleared by Reset and Calculate; the spinner handlers
        /// ignore changes while it is false.
        /// </summary>
        private bool _enabled = false;

        public CalibrationRotation_TwoPoint()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns to step 1 with only the first speed controls enabled. When initial data exists,
        /// both offset spinners are seeded with its Bhs.
        /// </summary>
        public void Reset()
        {
            _enabled = false;

            btnSet1.IsEnabled = true;
            spinnerSet1.IsEnabled = true;
            spinnerBhs1.IsEnabled = false;

            btnSet2.IsEnabled = false;
            spinnerSet2.IsEnabled = false;
            spinnerBhs2.IsEnabled = false;

            btnCalculate.IsEnabled = false;

            if (Manager.InitialCalibrationData != null)
            {
                spinnerBhs1.Value = Manager.InitialCalibrationData.Bhs;
                spinnerBhs2.Value = Manager.InitialCalibrationData.Bhs;
            }
        }

        #region UI Events

        private void btnSet1_Click(object sender, RoutedEventArgs e)
        {
            // A cleared or non-positive speed leaves the step where it is.
            if (spinnerSet1.Value != null && spinnerSet1.Value > 0)
            {
                _enabled = true;

                Manager.CalibrationData.Speed = 1;
                Manager.SetCalibration();

                float speed = (float)spinnerSet1.Value.Value;
                Manager.SetDeviceRotationSpeed(speed);
                Manager.CalibrationModel.Rotation.UserSet_1 = speed;

                btnSet1.IsEnabled = false;
                spinnerBhs1.IsEnabled = true;

                btnSet2.IsEnabled = true;
                spinnerSet2.IsEnabled = true;

                // Both references start at the initial Bhs. They are seeded after the controls
                // change and are not pushed to the device here.
                Manager.CalibrationModel.Rotation.ReferenceMeasurement_1 = Manager.InitialCalibrationData.Bhs;
                Manager.CalibrationModel.Rotation.ReferenceMeasurement_2 = Manager.InitialCalibrationData.Bhs;
            }
        }

        private void spinnerBhs1_ValueChanged(object sender, Controls.DecimalSpinner.ValueChangedEventArgs e)
        {
            if (!_enabled)
                return;

            // A cleared spinner counts as 0, and the fraction is dropped, so 7.9 is sent as 7.
            Manager.CalibrationData.Bhs = (short)(spinnerBhs1.Value ?? 0);
            Manager.CalibrationModel.Rotation.ReferenceMeasurement_1 = Manager.CalibrationData.Bhs;
            Manager.SetCalibration();
        }

        private void btnSet2_Click(object sender, RoutedEventArgs e)
        {
            if (spinnerSet2.Value != null && spinnerSet2.Value > 0)
            {
                // Unlike the three-point form, Bhs is not restored here, so the device keeps step
                // 1's edited Bhs until spinnerBhs2 changes.
                float speed = (float)spinnerSet2.Value.Value;
                Manager.SetDeviceRotationSpeed(speed);
                Manager.CalibrationModel.Rotation.UserSet_2 = speed;

                // Step 1 is locked once step 2 is applied; afterwards only the second offset and
                // Calculate remain enabled.
                spinnerSet1.IsEnabled = false;
                spinnerBhs1.IsEnabled = false;

                btnSet2.IsEnabled = false;
                spinnerBhs2.IsEnabled = true;

                btnCalculate.IsEnabled = true;
            }
        }

        private void spinnerBhs2_ValueChanged(object sender, Controls.DecimalSpinner.ValueChangedEventArgs e)
        {
            if (!_enabled)
                return;

            Manager.CalibrationData.Bhs = (short)(spinnerBhs2.Value ?? 0);
            Manager.CalibrationModel.Rotation.ReferenceMeasurement_2 = Manager.CalibrationData.Bhs;
            Manager.SetCalibration();
        }


        private void btnCalculate_Click(object sender, RoutedEventArgs e)
        {
            _enabled = false;

            System.UInt16 Ahs = Manager.InitialCalibrationData.Ahs;
            System.Int16 Bhs = Manager.InitialCalibrationData.Bhs;

            // The speeds are those applied at each step, whatever the spinners show now.
            float s1 = Manager.CalibrationModel.Rotation.UserSet_1;
            float s2 = Manager.CalibrationModel.Rotation.UserSet_2;

            // Offsets are taken from the initial Bhs: with an initial value of -20 and a spinner
            // at -5, b1 is 15.
            float b1 = (float)spinnerBhs1.Value.Value - Bhs;
            float b2 = (float)spinnerBhs2.Value.Value - Bhs;

            // Both results are computed from the initial values in the locals, sent together, and
            // then Reset returns to step 1 with _enabled already cleared.
            Manager.CalibrationData.Ahs = Manager.CalcAhs(Ahs, Bhs, s1, s2, b1, b2);
            Manager.CalibrationData.Bhs = Manager.CalcBhs(Ahs, Bhs, s1, s2, b1, b2);

            Manager.SetCalibration();

            Reset();
        }

        #endregion
    }
}
