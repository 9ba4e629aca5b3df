/*
 * Shows a menu with settings, terminal and calibration entries and follows the calibration
 * manager's begin and end events. While a run is active, the settings and terminal entries are
 * hidden and a flag is set. That flag makes Home cancel the run and select the calibration entry
 * instead of leaving the view.
 */
namespace WelvaZa.EnviroCom.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using WelvaZa.EnviroCom.Common;

    public partial class SettingsView : UserControl, ISwitchable
    {
        /// <summary>
        /// True between the begin and end events; Home_Click reads it to choose between cancelling
        /// and navigating.
        /// </summary>
        bool _calibrationProgress = false;

        public SettingsView()
        {
            InitializeComponent();

            CalibrationManager manager = CalibrationManager.Instance;
            manager.OnBeginCalibration += manager_OnBeginCalibration;
            manager.OnEndCalibration += manager_OnEndCalibration;
            // Each visit makes a new view, so the old one lets go of the manager when it leaves.
            Unloaded += delegate
            {
                manager.OnBeginCalibration -= manager_OnBeginCalibration;
                manager.OnEndCalibration -= manager_OnEndCalibration;
            };
        }

        private void manager_OnBeginCalibration(object sender, EventArgs e)
        {
            _calibrationProgress = true;

            // Hidden keeps the entries' layout space, unlike Collapsed, so the remaining menu does
            // not shift.
            this.MenuSettings.Visibility = System.Windows.Visibility.Hidden;
            this.MenuTerminal.Visibility = System.Windows.Visibility.Hidden;
        }

        private void manager_OnEndCalibration(object sender, EventArgs e)
        {
            this.MenuSettings.Visibility = System.Windows.Visibility.Visible;
            this.MenuTerminal.Visibility = System.Windows.Visibility.Visible;

            _calibrationProgress = false;
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            if (_calibrationProgress)
            {
                // During a run, Home stays on this view: it asks the manager to cancel and
                // re-selects the calibration entry.
                CalibrationManager.Instance.CancelCalibration();
                this.MenuCalibration.IsChecked = true;
            }
            else
                Switcher.Switch(new Home());
        }

        /// <summary>
        /// The switcher's state argument is not used by this view.
        /// </summary>
        public void UtilizeState(object state)
        {
        }
    }
}
