/*
 * Dialog that lets the user schedule a program run or start it at once; callers read Result,
 * RunNow and StartDate after it closes.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace WelvaZa.EnviroCom
{
    /// <summary>
    /// Логика взаимодействия для RunProgramDialog.xaml
    /// </summary>
    public partial class RunProgramDialog : Window
    {
        /// <summary>
        /// Stays false when the dialog closes through Cancel or any way other than a run button.
        /// </summary>
        public bool Result { get; set; }

        public bool RunNow { get; set; }

        public DateTime StartDate { get; set; }

        public RunProgramDialog()
        {
            InitializeComponent();
            StartDate = DateTime.Now;
            startDate.Value = DateTime.Now;
        }

        private void btnRun_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            // Falls back to the current time when the picker holds no value.
            StartDate = startDate.Value.HasValue ? startDate.Value.Value : DateTime.Now;
            Close();
        }

        private void btnRunNow_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            RunNow = true;
            StartDate = DateTime.Now;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
