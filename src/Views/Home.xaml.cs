namespace WelvaZa.EnviroCom.Views
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for Home.xaml: the start page, leading to the dashboard or the admin login.
  /// </summary>
  public partial class Home : UserControl, ISwitchable
  {
    public Home()
    {
      InitializeComponent();
    }

    private void btnDashboard_Click(object sender, RoutedEventArgs e)
    {
      Switcher.Switch(new MainView());
    }

    private void btnAdmin_Click(object sender, RoutedEventArgs e)
    {
      Switcher.Switch(new Login());
    }

    public void UtilizeState(object state)
    {
    }
  }
}
