/*
 * Dialog that collects a name for saving an equalizer profile. SetProfileSettings must be given a
 * CustomProfileClient first, since the name checks and OK write through it. Its existing user
 * names fill the preset combo, and picking one copies that name into the text box so it can be
 * overwritten. OK stores the typed name and closes with DialogResult true; Cancel and the close
 * handler return false.
 */
using SmartAudio.Core;
using SmartAudio.Core.Client.CnxtRender;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    /// <summary>
    /// Interaction logic for SaveEqProfile.xaml
    /// </summary>
    public partial class SaveEqProfile : Window
    {
        private CustomProfileClient _currentProfileSettings = null;
        /// <summary>
        /// The first combo selection change only selects the text box contents; later ones replace
        /// the text.
        /// </summary>
        private bool _initializing = true;

        public SaveEqProfile()
        {
            InitializeComponent();
            _userPreset.Focus();
        }

        public void SetProfileSettings(CustomProfileClient currentProfileSettings)
        {
            _currentProfileSettings = currentProfileSettings;
            comboPresets.DataContext = _currentProfileSettings.ExistingUserProfileNames;
            // Preselects the last user name; with none, the index is -1 and nothing is selected.
            comboPresets.SelectedIndex = _currentProfileSettings.ExistingUserProfileNames.Count - 1;
            btnOK.DataContext = currentProfileSettings;
            if (_currentProfileSettings.ExistingUserProfileNames.Count > 0)
            {
                _userPreset.Text = _currentProfileSettings.ExistingUserProfileNames[_currentProfileSettings.ExistingUserProfileNames.Count - 1];
            }
            // Deferred to Background priority. The combo is enabled only when more than one user
            // name exists.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                  new Action(() =>
                  {
                      if (_currentProfileSettings.ExistingUserProfileNames.Count > 1)
                        comboPresets.IsEnabled = true;
                      else
                          comboPresets.IsEnabled = false;
                  }));
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            _currentProfileSettings.ProfileName = _userPreset.Text;
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void comboPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initializing)
            {
                _userPreset.SelectAll();
                _initializing = false;
            }else
                _userPreset.Text = comboPresets.SelectedItem.ToString();
        }

        /// <summary>
        /// An exact match with an existing user name keeps OK enabled but leaves ProfileNameEntered
        /// unchanged. A trimmed match with ExistingProfileNames disables OK: with Rock listed,
        /// 'Rock ' is refused. Any other name within the limit is recorded in ProfileNameEntered.
        /// </summary>
        private void _profileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Names longer than the limit disable OK.
            if (_userPreset.Text.Length <= GlobalDefinitions._presetNameLengthLimit)
            {
                btnOK.IsEnabled = true;
                foreach (string profile in _currentProfileSettings.ExistingUserProfileNames)
                {
                    if (_userPreset.Text == profile)
                    {
                        return;
                    }
                }
                foreach (string profile in _currentProfileSettings.ExistingProfileNames)
                {
                    if (_userPreset.Text.Trim() == profile)
                    {
                        btnOK.IsEnabled = false;
                        return;
                    }
                }
                _currentProfileSettings.ProfileNameEntered = _userPreset.Text;
            }
            else
                btnOK.IsEnabled = false;
        }
    }
}
