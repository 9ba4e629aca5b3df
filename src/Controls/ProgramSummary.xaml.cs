using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Controls
{
    /// <summary>
    /// Interaction logic for ProgramSummary.xaml. Its DataContext is the ProgramViewModel to show:
    /// its status, start time and steps.
    /// </summary>
    public partial class ProgramSummary : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML layout; named elements stay null until it has run.
        /// </summary>
        public ProgramSummary()
        {
            InitializeComponent();
        }
    }
}
