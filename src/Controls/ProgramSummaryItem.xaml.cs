/*
 * Code-behind for a user control whose constructor only loads its XAML layout, with no logic here.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom.Controls
{
    /// <summary>
    /// Interaction logic for ProgramSummaryItem.xaml
    /// </summary>
    public partial class ProgramSummaryItem : UserControl
    {
        public ProgramSummaryItem()
        {
            InitializeComponent();
        }
    }
}
