/*
 * Runs a four-step rotation calibration and, at the end, computes new Als/Bls and Ahs/Bhs
 * coefficients from four measured points. Each Set button applies a positive speed with
 * SetDeviceRotationSpeed and keeps it in the model, then unlocks the next step. The offset
 * spinners (1–2 for Bls, 3–4 for Bhs) push each edit through SetCalibration, but only while a run
 * is active. Calculate turns each spinner's offset from the initial value, together with the
 * stored speeds, into new coefficients through CalcAhs and CalcBhs. It then sends them and returns
 * the control to step 1.
 */
using WelvaZa.EnviroCom.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Views
{
    /// <summary>
    /// Interaction logic for CalibrationRotation_ThreePoint.xaml
    /// </summary>
    public partial class CalibrationRotation_ThreePoint : UserControl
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
        /// Set by a successful step 1 and cleared by Reset and Calculate; the four spinner handlers
        /// do nothing while it is false, so values shown outside a run never reach the device.
        /// </summary>
        private bool _enabled = false;

        public CalibrationRotation_ThreePoint()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns the control to step 1, where only the first speed spinner and button are
        /// enabled. When initial data exists, the first two offset spinners are seeded with its Bls
        /// and the last two with its Bhs, so each step starts from the stored value.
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

            btnSet3.IsEnabled = false;
            spinnerSet3.IsEnabled = false;
            spinnerBhs3.IsEnabled = false;

            btnSet4.IsEnabled = false;
            spinnerSet4.IsEnabled = false;
            spinnerBhs4.IsEnabled = false;

            btnCalculate.IsEnabled = false;

            if (Manager.InitialCalibrationData != null)
            {
                spinnerBhs1.Value = Manager.InitialCalibrationData.Bls;
                spinnerBhs2.Value = Manager.InitialCalibrationData.Bls;
                spinnerBhs3.Value = Manager.InitialCalibrationData.Bhs;
                spinnerBhs4.Value = Manager.InitialCalibrationData.Bhs;
            }
        }

        #region UI Events

        private void btnSet1_Click(object sender, RoutedEventArgs e)
        {
            // A cleared or non-positive speed, such as 0, leaves everything unchanged, so the step
            // does not advance.
            if (spinnerSet1.Value != null && spinnerSet1.Value > 0)
            {
                _enabled = true;

                // All four references are seeded from the initial data here; steps 2 to 4 push
                // their reference before their speed, so each step starts from the initial value
                // rather than the previous step's edit.
                Manager.CalibrationModel.Rotation.ReferenceMeasurement_1 = Manager.InitialCalibrationData.Bls;
                Manager.CalibrationModel.Rotation.ReferenceMeasurement_2 = Manager.InitialCalibrationData.Bls;
                Manager.CalibrationModel.Rotation.ReferenceMeasurement_3 = Manager.InitialCalibrationData.Bhs;
                Manager.CalibrationModel.Rotation.ReferenceMeasurement_4 = Manager.InitialCalibrationData.Bhs;

                Manager.CalibrationData.Speed = 18;
                Manager.CalibrationData.Bls = (short)Manager.CalibrationModel.Rotation.ReferenceMeasurement_1;
                Manager.SetCalibration();

                // The speed sent to the device is also kept in UserSet_1, and Calculate reads it
                // from there rather than from the spinner.
                float speed = (float)spinnerSet1.Value.Value;
                Manager.SetDeviceRotationSpeed(speed);
                Manager.CalibrationModel.Rotation.UserSet_1 = speed;

                // Only the step-1 offset spinner and step 2's speed controls open; the step-1
                // speed spinner stays editable until step 2 is applied.
                btnSet1.IsEnabled = false;
                spinnerBhs1.IsEnabled = true;

                btnSet2.IsEnabled = true;
                spinnerSet2.IsEnabled = true;
            }
        }

        private void spinnerBhs1_ValueChanged(object sender, Controls.DecimalSpinner.ValueChangedEventArgs e)
        {
            if (!_enabled)
                return;

            // A cleared spinner counts as 0, and the fraction is dropped before the value is sent,
            // so 12.7 is sent as 12.
            Manager.CalibrationData.Bls = (short)(spinnerBhs1.Value ?? 0);
            Manager.CalibrationModel.Rotation.ReferenceMeasurement_1 = Manager.CalibrationData.Bls;
            Manager.SetCalibration();
        }

        private void btnSet2_Click(object sender, RoutedEventArgs e)
        {
            if (spinnerSet2.Value != null && spinnerSet2.Value > 0)
            {
                // Restores Bls to reference 2, the initial Bls seeded in step 1, so step 1's edit
                // does not carry into this step.
                Manager.CalibrationData.Bls = (short)Manager.CalibrationModel.Rotation.ReferenceMeasurement_2;
                Manager.SetCalibration();

                float speed = (float)spinnerSet2.Value.Value;
                Manager.SetDeviceRotationSpeed(speed);
                Manager.CalibrationModel.Rotation.UserSet_2 = speed;

                // Step 1 is now locked: its speed and offset spinners are disabled, so only the
                // current step's offset can change.
                btnSet2.IsEnabled = false;
                spinnerSet1.IsEnabled = false;

                spinnerBhs1.IsEnabled = false;
                spinnerBhs2.IsEnabled = true;

                btnSet3.IsEnabled = true;
                spinnerSet3.IsEnabled = true;
            }
        }

        private void spinnerBhs2_ValueChanged(object sender, Controls.DecimalSpinner.ValueChangedEventArgs e)
        {
            if (!_enabled)
                return;

            Manager.CalibrationData.Bls = (short)(spinnerBhs2.Value ?? 0);
            Manager.CalibrationModel.Rotation.ReferenceMeasurement_2 = Manager.CalibrationData.Bls;
            Manager.SetCalibration();
        }

        private void btnSet3_Click(object sender, RoutedEventArgs e)
        {
            if (spinnerSet3.Value != null && spinnerSet3.Value > 0)
            {
                // Step 3 switches to the Bhs pair; from here this control does not write Bls again
                // until Calculate.
                Manager.CalibrationData.Bhs = (short)Manager.CalibrationModel.Rotation.ReferenceMeasurement_3;
                Manager.SetCalibration();

                float speed = (float)spinnerSet3.Value.Value;
                Manager.SetDeviceRotationSpeed(speed);
                Manager.CalibrationModel.Rotation.UserSet_3 = speed;

                btnSet3.IsEnabled = false;
                spinnerSet2.IsEnabled = false;

                spinnerBhs2.IsEnabled = false;
                spinnerBhs3.IsEnabled = true;

                btnSet4.IsEnabled = true;
                spinnerSet4.IsEnabled = true;
            }
        }

        private void spinnerBhs3_ValueChanged(object sender, Controls.DecimalSpinner.ValueChangedEventArgs e)
        {
            if (!_enabled)
                return;

            Manager.CalibrationData.Bhs = (short)(spinnerBhs3.Value ?? 0);
            Manager.CalibrationModel.Rotation.ReferenceMeasurement_3 = Manager.CalibrationData.Bhs;
            Manager.SetCalibration();
        }

        private void btnSet4_Click(object sender, RoutedEventArgs e)
        {
            if (spinnerSet4.Value != null && spinnerSet4.Value > 0)
            {
                Manager.CalibrationData.Bhs = (short)Manager.CalibrationModel.Rotation.ReferenceMeasurement_4;
                Manager.SetCalibration();

                float speed = (float)spinnerSet4.Value.Value;
                Manager.SetDeviceRotationSpeed(speed);
                Manager.CalibrationModel.Rotation.UserSet_4 = speed;

                btnSet4.IsEnabled = false;
                spinnerSet3.IsEnabled = false;

                spinnerBhs3.IsEnabled = false;
                spinnerBhs4.IsEnabled = true;

                // After step 4 only the last offset spinner stays editable, and Calculate becomes
                // available.
                btnCalculate.IsEnabled = true;
            }
        }

        private void spinnerBhs4_ValueChanged(object sender, Controls.DecimalSpinner.ValueChangedEventArgs e)
        {
            if (!_enabled)
                return;

            Manager.CalibrationData.Bhs = (short)(spinnerBhs4.Value ?? 0);
            Manager.CalibrationModel.Rotation.ReferenceMeasurement_4 = Manager.CalibrationData.Bhs;
            Manager.SetCalibration();
        }        

        private void btnCalculate_Click(object sender, RoutedEventArgs e)
        {
            _enabled = false;

            // The initial values, not the ones pushed during the steps, are the base for both the
            // offsets and the new coefficients.
            System.UInt16 Als = Manager.InitialCalibrationData.Als;
            System.Int16 Bls = Manager.InitialCalibrationData.Bls;

            System.UInt16 Ahs = Manager.InitialCalibrationData.Ahs;
            System.Int16 Bhs = Manager.InitialCalibrationData.Bhs;

            // The speeds are those applied at each step. A speed spinner edited or cleared after
            // its step does not count.
            float s1 = Manager.CalibrationModel.Rotation.UserSet_1;
            float s2 = Manager.CalibrationModel.Rotation.UserSet_2;
            float s3 = Manager.CalibrationModel.Rotation.UserSet_3;
            float s4 = Manager.CalibrationModel.Rotation.UserSet_4;

            // Offsets are measured from the initial value: with an initial Bls of 100 and
            // spinnerBhs1 at 112, b1 is 12. Steps 1 and 2 are compared with Bls, steps 3 and 4
            // with Bhs.
            float b1 = (float)spinnerBhs1.Value.Value - Bls;
            float b2 = (float)spinnerBhs2.Value.Value - Bls;

            float b3 = (float)spinnerBhs3.Value.Value - Bhs;
            float b4 = (float)spinnerBhs4.Value.Value - Bhs;

            // The same two calculations serve both pairs: steps 1 and 2 give Als and Bls, and
            // steps 3 and 4 give Ahs and Bhs. Each call receives the initial values held in these
            // locals, not the results just assigned.
            Manager.CalibrationData.Als = Manager.CalcAhs(Als, Bls, s1, s2, b1, b2);
            Manager.CalibrationData.Bls = Manager.CalcBhs(Als, Bls, s1, s2, b1, b2);

            Manager.CalibrationData.Ahs = Manager.CalcAhs(Ahs, Bhs, s3, s4, b3, b4);
            Manager.CalibrationData.Bhs = Manager.CalcBhs(Ahs, Bhs, s3, s4, b3, b4);

            // Sends all four results together before Reset; _enabled was cleared at the start, so
            // spinner changes during Reset are ignored.
            Manager.SetCalibration();

            Reset();
        }

        #endregion
    }
}
