using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

using WelvaZa.EnviroCom.Common;

namespace WelvaZa.EnviroCom.Views
{
    /// <summary>
    /// The calibration history (one JSON record a line in CalibrationHistoryFilePath), with the
    /// start of a new calibration and the factory restore.
    /// </summary>
    public partial class CalibrationHistory : UserControl
    {
        public CalibrationHistory()
        {
            InitializeComponent();

            RefreshData();
        }

        /// <summary>
        /// Reloads the records from the history file.
        /// </summary>
        public void RefreshData()
        {
            string path = ConfigurationManager.CalibrationHistoryFilePath;
            listHistory.ItemsSource = File.Exists(path)
                ? File.ReadAllLines(path).Where(o => o.Trim().Length > 0).Select(o => JsonConvert.DeserializeObject<CalibrationModel>(o)).ToList()
                : null;
        }

        private void btnCalibrate_Click(object sender, RoutedEventArgs e)
        {
            CalibrationManager.Instance.BeginCalibration();
        }

        private void btnRestoreFactory_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModel).RestoreFactoryCalibration();
            RefreshData();
        }
    }
}
