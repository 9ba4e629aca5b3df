/*
 * A WPF view that lists the configured programs and lets the user add, edit, delete, start and
 * stop them. Add and edit share one editor panel, which binds to this control and raises Save. The
 * Save handler writes a new or replaced program both into the on-screen list and into the stored
 * configuration, then persists that configuration. Starting a program only stamps its start time
 * after a dialog, and it is refused while any listed program is enabled. The current selection in
 * the program list is the input for edit, delete, run and stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using WelvaZa.EnviroCom.Common;
using WelvaZa.EnviroCom.Controls;
using WelvaZa.EnviroCom.Engine;

namespace WelvaZa.EnviroCom.Views
{
    /// <summary>
    /// Interaction logic for Autorun.xaml
    /// </summary>
    public partial class Autorun : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// True while the editor panel is in use; bound through EditMode, whose setter raises
        /// change notification.
        /// </summary>
        private bool _editMode;
        /// <summary>
        /// Set by Add and cleared by Edit. No other shown code reads it.
        /// </summary>
        private bool _editAddNew;
        private ProgramViewModel _editProfile;
        private string _editProfileName = "aaaaa";

        /// <summary>
        /// Null when the DataContext is not a ViewModel, so callers that use it unchecked assume
        /// the XAML has set one.
        /// </summary>
        public ViewModel ViewModel
        {
            get { return this.DataContext as ViewModel; }
        }

        /// <summary>
        /// Returns null when nothing is selected or the selected item is not a ProgramModel, which
        /// makes the button handlers no-ops in that case.
        /// </summary>
        public ProgramViewModel SelectedProgram
        {
            get
            {
                if (listPrograms.SelectedItem is ProgramModel)
                {
                    return (listPrograms.SelectedItem as ProgramModel).Program;
                }
                return null;
            }
        }

        public Autorun()
        {
            InitializeComponent();
            // The editor binds to this control's EditMode, EditProfile and EditProfileName, which
            // are announced through InvokePropertyChanged.
            programEdit.DataContext = this;
            programEdit.Save += programEdit_Save;
            IsVisibleChanged += Autorun_IsVisibleChanged;
        }

        private void Autorun_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Selects the first program each time the view becomes visible, not when it is hidden.
            if ((bool)e.NewValue)
            {
                // by defualt select first item
                if (listPrograms.Items.Count > 0)
                {
                    listPrograms.SelectedIndex = 0;
                }
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            _editAddNew = true;
            // A fresh, empty profile means saving takes the add path unless the typed name matches
            // an existing program.
            this.EditProfile = new ProgramViewModel();
            this.EditMode = true;
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedProgram != null)
            {
                // An enabled program counts as running, so it cannot be edited while it runs.
                if (this.SelectedProgram.Enabled)
                {
                    MessageBox.Show(string.Format("Program '{0}' is currently in progress.", this.SelectedProgram.Name), 
                        "EnviroApp");
                    return;
                }

                _editAddNew = false;
                // Editing works on a clone, so cancelling leaves the listed program untouched
                // until Save assigns the clone back.
                this.EditProfile = this.SelectedProgram.Clone();
                foreach (var item in this.EditProfile.ProgramItems)
                {
                    // Points every item at the clone's own ProgramItems collection, so item
                    // operations act on the edited copy.
                    item.List = this.EditProfile.ProgramItems;
                }
                this.EditMode = true;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedProgram != null)
            {
                if (MessageBox.Show(string.Format("Delete program '{0}'?", this.SelectedProgram.Name), "EnviroApp",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The name is captured before the GUI removal, because removing the selected
                    // item can change SelectedProgram.
                    string name = this.SelectedProgram.Name;
                    // delete in GUI
                    ProgramModel p = (this.DataContext as ViewModel).Programs.Where(o => o.Name == name).FirstOrDefault();
                    if (p != null)
                    {
                        (this.DataContext as ViewModel).Programs.Remove(p);
                    }
                    // delete in configuration
                    ConfigurationModel m = ConfigurationManager.Configuration;
                    // The configuration is matched by exact name and saved only when a match is
                    // found.
                    p = m.Programs.Where(o => o.Name == name).FirstOrDefault();
                    if (p != null)
                    {
                        m.Programs.Remove(p);
                        ConfigurationManager.SaveConfiguration(m);
                    }
                }
            }
        }

        private void btnRunProgram_Click(object sender, RoutedEventArgs e)
        {
            RunProgram(this.SelectedProgram);
        }

        private void btnStopProgram_Click(object sender, RoutedEventArgs e)
        {
            StopProgram(this.SelectedProgram);
        }

        private void RunProgram(ProgramViewModel program)
        {
            // Only a non-null program that is not already enabled can be started.
            if (program != null && !program.Enabled)
            {
                ProgramViewModel runProgram = GetRunProgram();
                if (runProgram == null)
                {
                    RunProgramDialog dlg = new RunProgramDialog();
                    dlg.ShowDialog();
                    if (dlg.Result)
                    {
                        program.StopTime = null;
                        // Clearing StopTime and setting StartTime is all this method does; Run now
                        // uses the current time, otherwise the dialog's chosen date.
                        program.StartTime = dlg.RunNow ? DateTime.Now : dlg.StartDate;
                    }
                }
                else
                {
                    MessageBox.Show(string.Format("Run program '{0}' failed. Program '{1}' is currently in progress.",
                        this.SelectedProgram.Name, runProgram.Name), "EnviroApp");
                }
            }
        }

        private void StopProgram(ProgramViewModel program)
        {
            // The argument is not used; every program is stopped through the runner.
            ProgramRunner.Instance.StopAllPrograms(false);
        }

        /// <summary>
        /// Returns the first enabled program in list order, or null when none is enabled, so at
        /// most one program may be started at a time.
        /// </summary>
        private ProgramViewModel GetRunProgram()
        {
            ProgramViewModel program = null;
            foreach (var item in listPrograms.Items)
            {
                if (item is ProgramModel && (item as ProgramModel).Program.Enabled)
                {
                    program = (item as ProgramModel).Program;
                    break;
                }
            }
            return program;
        }

        public bool EditMode
        {
            set
            {
                _editMode = value;
                this.InvokePropertyChanged("EditMode");
            }
            get { return _editMode; }
        }

        public string EditProfileName
        {
            set
            {
                _editProfileName = value;
                this.InvokePropertyChanged("EditProfileName");
            }
            get { return _editProfileName; }
        }

        public ProgramViewModel EditProfile
        {
            set
            {
                _editProfile = value;
                this.InvokePropertyChanged("EditProfile");
            }
            get { return _editProfile; }
        }

        private void programEdit_Save(object sender, EventArgs e)
        {
            // A blank or whitespace-only name never reaches the configuration.
            if (!string.IsNullOrWhiteSpace(this.EditProfile.Name))
            {
                bool overrideProgram = false;

                string name = this.EditProfile.Name.Trim();
                // Names match ignoring case after trimming, so "Dry Run " matches an existing "dry
                // run".
                ProgramModel program = ((this.DataContext as ViewModel).Programs.Where(o => o.Name.ToLower() == name.ToLower()).FirstOrDefault());
                if (program != null)
                {
                    if (MessageBox.Show(string.Format("Program '{0}' already exists. Override program?", name),
                        "EnviroApp", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        overrideProgram = true;
                    }
                    else
                    {
                        // Declining leaves the editor open so the name can be changed.
                        return;
                    }
                }


                ConfigurationModel c = ConfigurationManager.Configuration;

                if (overrideProgram)
                {
                    // Replaces the program in the on-screen model and, below, in the configuration
                    // model found by the same case-insensitive name.
                    program.Program = EditProfile;

                    // edit configuration
                    program = c.Programs.Where(o => o.Name.ToLower() == name.ToLower()).FirstOrDefault();
                    if (program != null)
                    {
                        program.Program = EditProfile;
                    }

                    int index = listPrograms.SelectedIndex;
                    // Clearing and restoring the selection re-raises selection change so bound
                    // views reload the replaced program.
                    listPrograms.SelectedIndex = -1;
                    listPrograms.SelectedIndex = index;
                }
                else
                {
                    ProgramModel p = new ProgramModel()
                    {
                        Name = name,
                        Program = this.EditProfile
                    };

                    (this.DataContext as ViewModel).Programs.Add(p);
                    // The same ProgramModel instance goes into both the on-screen list and the
                    // configuration list; its Name is the trimmed text.
                    c.Programs.Add(p);
                }

                ConfigurationManager.SaveConfiguration(c);

                // After an add this selects the new program, which was appended last. An override
                // keeps the selection made above.
                if (!overrideProgram)
                    listPrograms.SelectedIndex = listPrograms.Items.Count - 1;
                this.EditMode = false;
            }
            else
            {
                MessageBox.Show("Please enter new program name.", "EnviroApp");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when there are subscribers, passing the given property name
        /// unchanged.
        /// </summary>
        public void InvokePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
