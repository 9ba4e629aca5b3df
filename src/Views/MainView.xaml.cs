/*
 * Collects key presses from the communication box into a buffer. Each non-Return key name is
 * turned into a character on key down, and the buffer is read and emptied on Return key up. Home
 * opens a new Home view, and any passed state is ignored.
 */
namespace WelvaZa.EnviroCom.Views
{
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    using System.Windows.Input;

    public partial class MainView : UserControl, ISwitchable
    {
        /// <summary>
        /// Shared by the two key handlers: KeyDown fills it, and a Return KeyUp drains it.
        /// </summary>
        private StringBuilder outputMessage = new StringBuilder();

        public MainView()
        {
            InitializeComponent();
        }

        private void tbCommunication_KeyDown(object sender, KeyEventArgs e)
        {
            // Marking the event handled stops further routed handlers from acting on the key.
            e.Handled = true;
            
            if (e.Key == Key.Return)
                return;

            char receivedByte;
            // For example, Key.A's name "A" parses to the character 'A'.
            char.TryParse(e.Key.ToString(), out receivedByte);

            this.outputMessage.Append(receivedByte);
        }

        private void tbCommunication_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.Return)
            {
                string message = this.outputMessage.ToString();
                // The buffer is cleared before the length check, so an empty Return also leaves it
                // empty.
                this.outputMessage.Clear();

                if (message.Length == 0)
                    return;
            }
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(new Home());
        }

        public void UtilizeState(object state)
        {
        }
    }
}
