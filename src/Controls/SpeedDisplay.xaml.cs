using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Controls
{ 
    /// <summary>
    /// Interaction logic for SpeedDisplay.xaml
    /// </summary>
    public partial class SpeedDisplay : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML layout; named elements stay null until it has run.
        /// </summary>
        public SpeedDisplay()
        {
            InitializeComponent();
        }
    }
}
