/*
 * Charts a temperature-against-time series from the bound ViewModel and forwards start, stop and
 * export button presses to it. When the data context changes, the control detaches from the old
 * view model, attaches to the new one and gives it a fresh plot model with a left temperature
 * axis, a bottom minutes axis and one line series. Each AnalyticsData change notification then
 * rebuilds that series and redraws it, while the scroll buttons pan the chart along the time axis.
 */
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Views
{
  /// <summary>
  /// Interaction logic for Analytics.xaml
  /// </summary>
  public partial class Analytics : UserControl
  {
    public Analytics()
    {
      InitializeComponent();
      // Listening for context changes lets the control move its PropertyChanged subscription and
      // plot setup to whichever view model is bound later.
      this.DataContextChanged += Analytics_DataContextChanged;
    }

    private void Analytics_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Detaching the previous view model keeps its later AnalyticsData changes from reaching this
      // handler after the context has moved on.
      if (e.OldValue is ViewModel)
      {
        (e.OldValue as ViewModel).PropertyChanged -= Analytics_PropertyChanged;
      }

      if (e.NewValue is ViewModel)
      {
        var viewModel = e.NewValue as ViewModel;
        viewModel.PropertyChanged += Analytics_PropertyChanged;

        // Setup plot model
        viewModel.AnalyticsPlotModel = new PlotModel();
        // The temperature axis first shows 0 to 100 °C and zooms within 0 to 200, with panning off
        // so the axis stays anchored at zero.
        viewModel.AnalyticsPlotModel.Axes.Add(new LinearAxis()
        {
          Position = AxisPosition.Left,
          AbsoluteMinimum = 0,
          AbsoluteMaximum = 200,
          Minimum = 0,
          Maximum = 100,
          MajorStep = 10,
          MinorStep = 5,
          TickStyle = TickStyle.Inside,
          Title = "T (°C)",
          IsPanEnabled = false,
          IsZoomEnabled = true,
        });

        // The time axis first shows 20 minutes but can be panned and zoomed anywhere within 0 to
        // 1000 minutes.
        viewModel.AnalyticsPlotModel.Axes.Add(new LinearAxis()
        {
          Position = AxisPosition.Bottom,
          AbsoluteMinimum = 0,
          AbsoluteMaximum = 1000,
          Minimum = 0,
          Maximum = 20,
          MajorStep = 1,
          MinorStep = 0.5,
          TickStyle = TickStyle.Inside,
          Title = "t (min)",
          IsPanEnabled = true,
          IsZoomEnabled = true
        });

        // This single series at index 0 is the one the PropertyChanged handler clears and refills.
        viewModel.AnalyticsPlotModel.Series.Add(new LineSeries());
      }
    }

    private void Analytics_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // The series is rebuilt from scratch on each notification, so every point in AnalyticsData
      // is copied again, with Value cast to double for the plot.
      if (e.PropertyName == nameof(ViewModel.AnalyticsData))
      {
        var viewModel = sender as ViewModel;
        (viewModel.AnalyticsPlotModel.Series[0] as LineSeries).Points.Clear();
        for (int i = 0; i < viewModel.AnalyticsData.Count; i++)
        {
          (viewModel.AnalyticsPlotModel.Series[0] as LineSeries).Points.Add(
            new DataPoint(viewModel.AnalyticsData[i].Time, (double)viewModel.AnalyticsData[i].Value));
        }
        // Passing true makes OxyPlot reprocess the series data before redrawing, so the new points
        // appear.
        viewModel.AnalyticsPlotModel.InvalidatePlot(true);
      }
    }

    private void startButton_Click(object sender, RoutedEventArgs e)
    {
      (DataContext as ViewModel).StartAnalytics();
    }

    private void stopButton_Click(object sender, RoutedEventArgs e)
    {
      (DataContext as ViewModel).StopAnalytics();
    }

    private void exportButton_Click(object sender, RoutedEventArgs e)
    {
      var viewModel = DataContext as ViewModel;

      // A start time of DateTime.MinValue means analytics never ran, so there is nothing to
      // export.
      if (viewModel.AnalyticsStartTime == DateTime.MinValue)
        return; // start analytics, please!

      // Configure save file dialog box
      SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
      // The suggested name stamps start and stop to the minute, using the current time as the stop
      // while a run is still going.
      dlg.FileName = string.Format(
        "enviro.{0}-{1}.txt",
        viewModel.AnalyticsStartTime.ToString("yyyyMMddHHmm"),
        (viewModel.AnalyticsStopTime > DateTime.MinValue ? viewModel.AnalyticsStopTime : DateTime.Now).ToString("yyyyMMddHHmm"));

      // Show save file dialog box
      bool? result = dlg.ShowDialog();

      // Process save file dialog box results 
      if (result == true)
      {
        // Save document
        var exception = viewModel.SaveAnalytics(dlg.FileName);
        // SaveAnalytics reports failure by returning the exception rather than throwing it.
        if (exception != null)
        {
          MessageBox.Show(exception.Message, "EnviroApp");
        }
      }
    }

    private void btnScrollRight_Click(object sender, RoutedEventArgs e)
    {
      // Axes[1] is the bottom time axis, whose Scale is pixels per minute, so each click pans the
      // view by one minute.
      plot.PanAllAxes(new Vector(-plot.Model.Axes[1].Scale, 0));
    }

    private void btnScrollLeft_Click(object sender, RoutedEventArgs e)
    {
      plot.PanAllAxes(new Vector(plot.Model.Axes[1].Scale, 0));
    }
  }
}
