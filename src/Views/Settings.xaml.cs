namespace WelvaZa.EnviroCom.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using WelvaZa.EnviroCom.Common;

    /// <summary>
    /// The SETTINGS page of the admin area: start screen, serial port, SMTP account, alarm message
    /// and recipients, and the administrator's login and password. Every field writes straight to
    /// the ViewModel, which saves the configuration on each change.
    /// </summary>
    public partial class Settings : UserControl
    {
        public Settings()
        {
            InitializeComponent();
        }

        public ViewModel ViewModel { get { return DataContext as ViewModel; } }

        /// <summary>
        /// A PasswordBox cannot be bound, so the SMTP password is copied in when the ViewModel
        /// arrives and written back on every change.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.pbSMTPPassword.Password = this.ViewModel.SMTPPassword ?? "";
            }
        }

        private void pbSMTPPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.SMTPPassword = this.pbSMTPPassword.Password;
            }
        }

        /// <summary>
        /// Sends the alarm message to the alarm recipients at once, outside the e-mail queue, and
        /// shows the error or that it was sent.
        /// </summary>
        private void btnTestEmail_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            Exception error = EmailManager.TestEmail(this.ViewModel.AlarmMessage, this.ViewModel.AlarmMessageSubject, EmailManager.AlarmRecipients);
            if (error != null)
            {
                MessageBox.Show(error.Message, "EnviroApp");
            }
            else
            {
                MessageBox.Show("Test e-mail was sent", "EnviroApp");
            }
        }

        /// <summary>
        /// Stores the login and the hash of the new password, which Login checks with
        /// PasswordHasher.ValidatePassword.
        /// </summary>
        private void btnSaveAdmin_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            if (!PasswordHasher.CheckPasswordMatch(this.pbAdminPassword.Password, this.pbAdminPasswordRetype.Password))
            {
                MessageBox.Show("Passwords do not match", "EnviroApp");
                return;
            }

            this.ViewModel.AdminLogin = this.tbAdminLogin.Text;
            this.ViewModel.AdminPassword = PasswordHasher.EncodePassword(this.pbAdminPassword.Password);
            this.pbAdminPassword.Clear();
            this.pbAdminPasswordRetype.Clear();
            MessageBox.Show("Administrator login and password saved", "EnviroApp");
        }
    }
}
