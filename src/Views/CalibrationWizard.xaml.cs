/*
 * Drives a staged calibration screen over the shared CalibrationManager singleton. At the None
 * stage, Next writes the chosen temperature and rotation modes into the manager's model and then
 * asks the manager to advance. The manager's stage event comes back here, and the handler reads
 * Stage to decide which step view is reset and shown and whether Next reads "FINISH". The view
 * keeps no stage of its own, and Cancel is passed straight to the manager.
 */
namespace WelvaZa.EnviroCom.Views
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using WelvaZa.EnviroCom.Common;

    public partial class CalibrationWizard : UserControl
    {
        /// <summary>
        /// Set once in the constructor to the singleton, so every handler reads and drives the same
        /// calibration state.
        /// </summary>
        CalibrationManager _manager = null;

        public CalibrationWizard()
        {
            InitializeComponent();

            _manager = CalibrationManager.Instance;
            // Every stage change, including a return to the start screen, goes through this
            // handler to rebuild the visible step.
            _manager.OnCalibrationStage += _manager_OnCalibrationStage;
         }

        private void _manager_OnCalibrationStage(object sender, EventArgs e)
        {
            // The caption and Cancel are reset first, so a branch only has to override the caption
            // when its step is the last one.
            this.btnNext.Content = "NEXT";
            this.btnCancel.Visibility = Visibility.Visible;

            switch (_manager.Stage)
            {
                case CalibrationStages.Temperature:
                    // Any mode other than OnePoint takes the two-point view.
                    if (_manager.CalibrationModel.Temperature.Mode == TemperatureCalibrationMode.OnePoint)
                    {
                        this.calibrationTemperature1View.Reset();
                        this.calibrationTemperature1View.Visibility = Visibility.Visible;
                        this.calibrationTemperature2View.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.calibrationTemperature2View.Reset();
                        this.calibrationTemperature2View.Visibility = Visibility.Visible;
                        this.calibrationTemperature1View.Visibility = Visibility.Collapsed;
                    }
                    this.startInfoGrid.Visibility = Visibility.Collapsed;
                    this.calibrationRotation1View.Visibility = Visibility.Collapsed;
                    this.calibrationRotation2View.Visibility = Visibility.Collapsed;
                    this.calibrationRotation3View.Visibility = Visibility.Collapsed;

                    // With rotation skipped, temperature is the final step, so Next is labelled
                    // "FINISH".
                    if (_manager.CalibrationModel.Rotation.Mode == RotationCalibrationMode.Skip)
                    {
                        this.btnNext.Content = "FINISH";
                    }
                    break;

                case CalibrationStages.Rotation:

                    // OnePoint and TwoPoint get their own views, and every other mode falls to the
                    // three-point view.
                    if (_manager.CalibrationModel.Rotation.Mode == RotationCalibrationMode.OnePoint)
                    {
                        this.calibrationRotation1View.Reset();
                        this.calibrationRotation1View.Visibility = Visibility.Visible;
                        this.calibrationRotation2View.Visibility = Visibility.Collapsed;
                        this.calibrationRotation3View.Visibility = Visibility.Collapsed;
                    }
                    else if (_manager.CalibrationModel.Rotation.Mode == RotationCalibrationMode.TwoPoint)
                    {
                        this.calibrationRotation2View.Reset();
                        this.calibrationRotation2View.Visibility = Visibility.Visible;
                        this.calibrationRotation1View.Visibility = Visibility.Collapsed;
                        this.calibrationRotation3View.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.calibrationRotation3View.Reset();
                        this.calibrationRotation3View.Visibility = Visibility.Visible;
                        this.calibrationRotation1View.Visibility = Visibility.Collapsed;
                        this.calibrationRotation2View.Visibility = Visibility.Collapsed;
                    }
                    this.startInfoGrid.Visibility = Visibility.Collapsed;
                    this.calibrationTemperature1View.Visibility = Visibility.Collapsed;
                    this.calibrationTemperature2View.Visibility = Visibility.Collapsed;
                    // Rotation always gets "FINISH", because no step follows it in this handler.
                    this.btnNext.Content = "FINISH";
                    break;

                // Any stage other than Temperature or Rotation shows the start screen and puts
                // both checkboxes and the one-point radios back to their defaults, overwriting
                // earlier choices.
                default:
                    this.startInfoGrid.Visibility = Visibility.Visible;

                    this.chbTemperature.IsChecked = true;
                    this.rbTemperatureOnePoint.IsChecked = true;
                    this.chbRotation.IsChecked = true;
                    this.rbRotationOnePoint.IsChecked = true;

                    this.calibrationTemperature1View.Visibility = Visibility.Collapsed;
                    this.calibrationTemperature2View.Visibility = Visibility.Collapsed;
                    this.calibrationRotation1View.Visibility = Visibility.Collapsed;
                    this.calibrationRotation2View.Visibility = Visibility.Collapsed;
                    this.calibrationRotation3View.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _manager.CancelCalibration();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Modes are written only while no calibration is running; later presses just advance.
            // If neither box is ticked, the method returns and nothing starts.
            if (_manager.Stage == CalibrationStages.None)
            {
                // Start Calibration
                if (this.chbTemperature.IsChecked != true && this.chbRotation.IsChecked != true)
                    return;

                // IsChecked is a nullable bool, so "!= true" treats both null and false as
                // unticked. For example, temperature ticked with the one-point radio off gives
                // TwoPoint.
                if (this.chbTemperature.IsChecked != true)
                    _manager.CalibrationModel.Temperature.Mode = TemperatureCalibrationMode.Skip;
                else if (this.rbTemperatureOnePoint.IsChecked == true)
                    _manager.CalibrationModel.Temperature.Mode = TemperatureCalibrationMode.OnePoint;
                else
                    _manager.CalibrationModel.Temperature.Mode = TemperatureCalibrationMode.TwoPoint;

                // When rotation is ticked but neither the one-point nor the two-point radio is
                // set, the mode falls to ThreePoint.
                if (this.chbRotation.IsChecked != true)
                    _manager.CalibrationModel.Rotation.Mode = RotationCalibrationMode.Skip;
                else if (this.rbRotationOnePoint.IsChecked == true)
                    _manager.CalibrationModel.Rotation.Mode = RotationCalibrationMode.OnePoint;
                else if (this.rbRotationTwoPoints.IsChecked == true)
                    _manager.CalibrationModel.Rotation.Mode = RotationCalibrationMode.TwoPoint;
                else
                    _manager.CalibrationModel.Rotation.Mode = RotationCalibrationMode.ThreePoint;
            }

            // This call comes after the modes are set, so the stage event it leads to sees the new
            // modes.
            _manager.NextStage();
        }

        private void terminalList_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Keeps the newest terminal output in view each time the bound content updates.
            terminalList.ScrollToEnd();
        }
    }
}
