/*
 * Code-behind for a settings control with three adjust buttons. Each button first passes its
 * command name to the SettingsViewModel in the DataContext. It then raises a matching event that
 * carries one current value read from that view model. The DataContext must be a SettingsViewModel
 * before any button is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelvaZa.EnviroCom.Controls
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        /// <summary>
        /// Each event carries an AdjValueEventArgs with only the matching value set, so the other
        /// values keep their defaults.
        /// </summary>
        public event EventHandler<EventArgs> AdjTemp;
        public event EventHandler<EventArgs> AdjSpeed;
        public event EventHandler<EventArgs> AdjTime;

        public bool AdjButtonsEnabled
        {
            get { return (bool)GetValue(AdjButtonsEnabledProperty); }
            set { SetValue(AdjButtonsEnabledProperty, value); }
        }

        /// <summary>
        /// The value defaults to true when no binding or setter gives it another one.
        /// </summary>
        public static readonly DependencyProperty AdjButtonsEnabledProperty =
            DependencyProperty.Register("AdjButtonsEnabled", typeof(bool), typeof(Settings),
            new FrameworkPropertyMetadata(true));


        public Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs on the tunnelling preview of the press, so the view model is told before the
        /// pressed element handles it. A DataContext of any other type throws on this cast.
        /// </summary>
        private void AdjTemp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)this.DataContext).InvokeSendMessage("AdjTemp");

            // With no subscribers the event is skipped, but the view model has already been told.
            if (AdjTemp != null)
            {
                AdjTemp(this, new AdjValueEventArgs() { Temp = ((SettingsViewModel)this.DataContext).AdjTemp });
            }
        }

        private void AdjSpeed_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)this.DataContext).InvokeSendMessage("AdjSpeed");

            if (AdjSpeed != null)
            {
                AdjSpeed(this, new AdjValueEventArgs() { Speed = ((SettingsViewModel)this.DataContext).AdjSpeed });
            }
        }

        private void AdjTime_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)this.DataContext).InvokeSendMessage("AdjTime");

            if (AdjTime != null)
            {
                AdjTime(this, new AdjValueEventArgs() { Time = ((SettingsViewModel)this.DataContext).AdjTimer });
            }
        }
    }
}
