/*
 * Code-behind for a dashboard whose start and stop buttons drive the communication engine of the
 * ViewModel set as DataContext.
 */
namespace WelvaZa.EnviroCom.Views
{
  using Common;
  using Controls;
  using Newtonsoft.Json;
  using OxyPlot;
  using OxyPlot.Axes;
  using OxyPlot.Series;
  using System.Collections.Concurrent;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for Dashboard.xaml
  /// </summary>
  public partial class Dashboard : UserControl
  {
    public Dashboard()
    {
      InitializeComponent();
    }

    private void startButton_Click(object sender, RoutedEventArgs e)
    {
      // A click while the engine is already running does nothing, so StartEngine is never called
      // twice.
      if (((ViewModel)this.DataContext).EngineWorking)
      {
        return;
      }

      ((ViewModel)this.DataContext).StartEngine(true);
      // StartEngine reports failure only through EngineWorking, so the flag is read again after
      // the call before warning the user.
      if (!((ViewModel)this.DataContext).EngineWorking)
      {
        MessageBox.Show("Unable to start device communication. Please check your COM settings.", "EnviroApp");
      }
    }

    private void stopButton_Click(object sender, RoutedEventArgs e)
    {
      ((ViewModel)this.DataContext).StopEngine();
    }
  }
}
