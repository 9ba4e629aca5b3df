/*
 * Code-behind whose constructor only loads the control's XAML layout, adding no state or logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Controls
{
    /// <summary>
    /// Interaction logic for SummarySettings.xaml
    /// </summary>
    public partial class SummarySettings : UserControl
    {
        public SummarySettings()
        {
            InitializeComponent();
        }
    }
}
