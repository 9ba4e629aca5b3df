/*
 * Checks typed credentials first against the super user known to PasswordHasher, then against the
 * admin login and stored password held by the ViewModel, and opens the settings view on a match.
 * Cancel returns to the home page, and pressing Enter in the password box submits the form.
 */
namespace WelvaZa.EnviroCom.Views
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using Common;

  /// <summary>
  /// Interaction logic for Login.xaml
  /// </summary>
  public partial class Login : UserControl
  {
    public Login()
    {
      InitializeComponent();
    }

    public ViewModel ViewModel => DataContext as ViewModel;

    public string UserLogin => tbLogin.Text;

    public string UserPassword => tbPassword.Password;

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      Switcher.Switch(new Home());    // Return to the home page
    }

    private void btnLogin_Click(object sender, RoutedEventArgs e)
    {
      // Without a ViewModel as DataContext the click does nothing, not even a message.
      if (this.ViewModel != null)
      {
        if (string.IsNullOrEmpty(this.UserLogin) || string.IsNullOrEmpty(this.UserPassword))
        {
          MessageBox.Show("Login and password cannot be empty", "EnviroApp");
        }
        else if (PasswordHasher.ValidateSuperUser(this.UserLogin, this.UserPassword))
        {
          Switcher.Switch(new SettingsView());
        }
        else if (this.ViewModel.AdminLogin == this.UserLogin)
        {
          // The typed password is checked through PasswordHasher against the stored AdminPassword
          // rather than compared directly.
          if (PasswordHasher.ValidatePassword(this.UserPassword, this.ViewModel.AdminPassword))
          {
            Switcher.Switch(new SettingsView());
          }
          else
          {
            MessageBox.Show("Login or password is incorrect", "EnviroApp");
          }
        }
        else
        {
          MessageBox.Show("Login or password is incorrect", "EnviroApp");
        }
      }
    }

    private void tbPassword_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        // The login handler never reads its event arguments, so null is passed for them.
        this.btnLogin_Click(sender, null);
      }
    }
  }
}
