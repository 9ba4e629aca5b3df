using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Controls
{
    /// <summary>
    /// Interaction logic for TimerDisplay.xaml
    /// </summary>
    public partial class TimerDisplay : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML layout; named elements stay null until it has run.
        /// </summary>
        public TimerDisplay()
        {
            InitializeComponent();
        }
    }
}
