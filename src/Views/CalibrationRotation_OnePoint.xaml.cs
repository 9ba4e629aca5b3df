using WelvaZa.EnviroCom.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Views
{
    /// <summary>
    /// One-point rotation calibration on the high range: only the offset Bhs is changed, until the
    /// speed read at the set speed is right.
    /// </summary>
    public partial class CalibrationRotation_OnePoint : UserControl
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

        private bool _enabled = false;

        public CalibrationRotation_OnePoint()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns the page to its first step. The guard flag is cleared before the spinner is
        /// seeded, so the seeding does not write to the device.
        /// </summary>
        public void Reset()
        {
            _enabled = false;

            btnSet1.IsEnabled = true;
            spinnerSet1.IsEnabled = true;
            spinnerBhs1.IsEnabled = false;

            btnCalculate.IsEnabled = false;

            if (Manager.InitialCalibrationData != null)
            {
                spinnerBhs1.Value = Manager.InitialCalibrationData.Bhs;
            }
        }

        #region UI Events

        /// <summary>
        /// Runs only for a speed above zero. As in the two-point page, the fixed speed value is
        /// written before the target speed is applied.
        /// </summary>
        private void btnSet1_Click(object sender, RoutedEventArgs e)
        {
            if (spinnerSet1.Value != null && spinnerSet1.Value > 0)
            {
                _enabled = true;

                Manager.CalibrationData.Speed = 1;
                Manager.SetCalibration();

                float speed = (float)spinnerSet1.Value.Value;
                Manager.SetDeviceRotationSpeed(speed);
                Manager.CalibrationModel.Rotation.UserSet_1 = speed;
                Manager.CalibrationModel.Rotation.ReferenceMeasurement_1 = Manager.InitialCalibrationData.Bhs;

                btnSet1.IsEnabled = false;
                spinnerSet1.IsEnabled = false;
                spinnerBhs1.IsEnabled = true;

                btnCalculate.IsEnabled = true;
            }
        }

        /// <summary>
        /// Each reading change is written to the device immediately. The cast to short drops any
        /// fraction.
        /// </summary>
        private void spinnerBhs1_ValueChanged(object sender, Controls.DecimalSpinner.ValueChangedEventArgs e)
        {
            if (!_enabled)
                return;

            Manager.CalibrationData.Bhs = (short)(spinnerBhs1.Value ?? 0);
            Manager.CalibrationModel.Rotation.ReferenceMeasurement_1 = Manager.CalibrationData.Bhs;
            Manager.SetCalibration();
        }

        /// <summary>
        /// The last reading is kept as the new Bhs and written.
        /// </summary>
        private void btnCalculate_Click(object sender, RoutedEventArgs e)
        {
            _enabled = false;

            Manager.CalibrationData.Bhs = (short)(spinnerBhs1.Value ?? 0);
            Manager.SetCalibration();

            Reset();
        }

        #endregion
    }
}
