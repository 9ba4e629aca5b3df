/*
 * Switches between a calibration wizard and a calibration history view in response to the shared
 * CalibrationManager instance's begin and end events.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using WelvaZa.EnviroCom.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Views
{  
  /// <summary>
  /// Interaction logic for Calibration.xaml
  /// </summary>
  public partial class Calibration : UserControl
  {
    public ViewModel ViewModel { get { return DataContext as ViewModel; } }

    public CalibrationManager Manager { get { return CalibrationManager.Instance; } }

    public Calibration()
    {
      InitializeComponent();

      // The handlers are removed when the settings view that holds this control is left.
      Manager.OnBeginCalibration += Manager_OnBeginCalibration;
      Manager.OnEndCalibration += Manager_OnEndCalibration;
      // Because the manager is a shared instance that outlives this control, unsubscribing on
      // Unloaded keeps it from calling into a removed view.
      Unloaded += delegate
      {
        Manager.OnBeginCalibration -= Manager_OnBeginCalibration;
        Manager.OnEndCalibration -= Manager_OnEndCalibration;
      };
    }   
    
    /// <summary>
    /// Finishing a calibration brings the history back and reloads it so the new result is listed.
    /// </summary>
    private void Manager_OnEndCalibration(object sender, EventArgs e)
    {
      // show history
      calibrationHistoryView.Visibility = Visibility.Visible;
      calibrationWizardView.Visibility = Visibility.Hidden;

      calibrationHistoryView.RefreshData();
    }

    private void Manager_OnBeginCalibration(object sender, EventArgs e)
    {
      // show wizard
      calibrationWizardView.Visibility = Visibility.Visible;
      calibrationHistoryView.Visibility = Visibility.Hidden;
    }      
  }  
}
