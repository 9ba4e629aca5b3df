/*
 * Code-behind for a temperature display with two unit buttons. Each button sets its unit flag on
 * the ViewModel in the DataContext and swaps the green and grey styles, so the chosen unit's
 * button shows green.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Controls
{
    /// <summary>
    /// Interaction logic for TemperatureDisplay.xaml
    /// </summary>
    public partial class TemperatureDisplay : UserControl
    {
        public TemperatureDisplay()
        {
            InitializeComponent();
        }

        private void btnUnitC_Click(object sender, RoutedEventArgs e)
        {
            // When the DataContext is not a ViewModel no flag is set, yet the styles below still
            // switch.
            if (this.DataContext is ViewModel)
            {
                (this.DataContext as ViewModel).IsTempUnitC = true;
            }

            btnUnitC.Style = this.FindResource("GreenButton") as Style;
            btnUnitF.Style = this.FindResource("GreyButton") as Style;
        }

        private void btnUnitF_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ViewModel)
            {
                (this.DataContext as ViewModel).IsTempUnitF = true;
            }

            btnUnitF.Style = this.FindResource("GreenButton") as Style;
            btnUnitC.Style = this.FindResource("GreyButton") as Style;
        }
    }
}
