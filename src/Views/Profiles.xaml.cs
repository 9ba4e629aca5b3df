using System.Linq;
using System.Windows;
using System.Windows.Controls;

using WelvaZa.EnviroCom.Common;

namespace WelvaZa.EnviroCom.Views
{
    /// <summary>
    /// Interaction logic for Profiles.xaml: the saved settings profiles, kept both in
    /// ViewModel.Profiles and in the configuration.
    /// </summary>
    public partial class Profiles : UserControl
    {
        public ViewModel ViewModel
        {
            get { return this.DataContext as ViewModel; }
        }

        public ProfileModel SelectedProfile
        {
            get { return listProfiles.SelectedItem as ProfileModel; }
        }

        public Profiles()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Saves a clone of the current settings under the typed name. Names are matched trimmed
        /// and case-insensitively, as Autorun does; an existing profile is replaced only after the
        /// user agrees.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbProfileName.Text))
            {
                MessageBox.Show("Please enter profile name.", "EnviroApp");
                return;
            }

            string name = tbProfileName.Text.Trim();
            ProfileModel existing = this.ViewModel.Profiles.Where(o => o.Name.ToLower() == name.ToLower()).FirstOrDefault();
            if (existing != null)
            {
                if (MessageBox.Show(string.Format("Profile '{0}' already exists. Override profile?", name),
                    "EnviroApp", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            SettingsViewModel settings = this.ViewModel.CurrentSettings.Clone();
            // The name is shown as the status profile when these settings are sent.
            settings.Name = name;
            ProfileModel profile = new ProfileModel()
            {
                Name = name,
                Profile = settings
            };

            ConfigurationModel c = ConfigurationManager.Configuration;

            // An overridden profile keeps its place in both lists.
            if (existing != null)
            {
                this.ViewModel.Profiles[this.ViewModel.Profiles.IndexOf(existing)] = profile;
            }
            else
            {
                this.ViewModel.Profiles.Add(profile);
            }

            ProfileModel stored = c.Profiles.Where(o => o.Name.ToLower() == name.ToLower()).FirstOrDefault();
            if (stored != null)
            {
                c.Profiles[c.Profiles.IndexOf(stored)] = profile;
            }
            else
            {
                c.Profiles.Add(profile);
            }

            ConfigurationManager.SaveConfiguration(c);

            listProfiles.SelectedItem = profile;
        }

        /// <summary>
        /// The ViewModel stores a clone, so dashboard edits don't change the saved profile. While
        /// the engine runs the whole profile is sent; otherwise the next start sends it.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedProfile != null)
            {
                this.ViewModel.CurrentSettings = this.SelectedProfile.Profile;
                if (this.ViewModel.EngineWorking)
                {
                    this.ViewModel.SendCurrentSettingsProfile();
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedProfile != null)
            {
                if (MessageBox.Show(string.Format("Delete profile '{0}'?", this.SelectedProfile.Name), "EnviroApp",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    string name = this.SelectedProfile.Name;
                    // delete in GUI
                    this.ViewModel.Profiles.Remove(this.SelectedProfile);

                    // delete in configuration
                    ConfigurationModel c = ConfigurationManager.Configuration;
                    ProfileModel p = c.Profiles.Where(o => o.Name == name).FirstOrDefault();
                    if (p != null)
                    {
                        c.Profiles.Remove(p);
                        ConfigurationManager.SaveConfiguration(c);
                    }
                }
            }
        }
    }
}
