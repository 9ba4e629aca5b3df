namespace WelvaZa.EnviroCom.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using WelvaZa.EnviroCom.Common;

    /// <summary>
    /// The TERMINAL page: the communication and log lines that Logger keeps in
    /// ViewModel.TerminalData, kept scrolled to the newest line.
    /// </summary>
    public partial class Terminal : UserControl
    {
        public Terminal()
        {
            InitializeComponent();
        }

        private void terminalList_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            terminalList.ScrollToEnd();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            Logger.ClearTerminalMessages();
        }
    }
}
