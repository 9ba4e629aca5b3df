using WelvaZa.EnviroCom.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelvaZa.EnviroCom.Controls
{
    /// <summary>
    /// Interaction logic for ProgramEdit.xaml
    /// </summary>
    public partial class ProgramEdit : UserControl
    {
        public event EventHandler Save;

        public ProgramItemViewModel SelectedItem
        {
            get
            {
                return listProgramItems.SelectedItem as ProgramItemViewModel;
            }
        }

        public WelvaZa.EnviroCom.Views.Autorun ParentContext
        {
            get
            {
                return this.DataContext as WelvaZa.EnviroCom.Views.Autorun;
            }
        }

        public ProgramViewModel Program
        {
            get { return ParentContext.EditProfile; }
        }

        public ProgramEdit()
        {
            InitializeComponent();

            IsVisibleChanged += ProgramEdit_IsVisibleChanged;
        }

        void ProgramEdit_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                if (listProgramItems.Items.Count > 0)
                {
                    listProgramItems.SelectedIndex = 0;
                }
            }
        }

        private void programName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OnSave();
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            OnSave();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ParentContext.EditMode = false;
        }

        private void btnAddItem_Click(object sender, RoutedEventArgs e)
        {
            Program.ProgramItems.Add(new ProgramItemViewModel(Program.ProgramItems));
            listProgramItems.SelectedIndex = listProgramItems.Items.Count - 1;
        }

        private void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem != null)
            {
                Program.ProgramItems.Remove(SelectedItem);
            }
        }

        private void OnSave()
        {
            if (Save != null)
            {
                Save(this, new EventArgs());
            }
        }
    }
}
