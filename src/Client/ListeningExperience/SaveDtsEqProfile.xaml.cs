using System;
using System.Windows;
using System.Windows.Controls;
using SmartAudio.Core;
using SmartAudio.Core.Client.CnxtRender;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    /// <summary>
    /// Interaction logic for SaveDtsEqProfile.xaml
    /// </summary>
    public partial class SaveDtsEqProfile : Window
    {
        /// <summary>
        /// True until the first SelectionChanged, which comes from SetProfileSettings choosing the
        /// last name; that event only selects the prefilled text.
        /// </summary>
        private bool _initializing = true;
        private CustomProfileClient _currentProfileSettings;

        /// <summary>
        /// SaveDtsEqProfile constructor
        /// </summary>
        public SaveDtsEqProfile()
        {
            InitializeComponent();
            _userPreset.Focus();
        }

        /// <summary>
        /// Sets the CustomProfileClient object
        /// </summary>
        /// <param name="currentProfileSettings">CustomProfileClient object</param>
        public void SetProfileSettings(CustomProfileClient currentProfileSettings)
        {
            _currentProfileSettings = currentProfileSettings;

            comboPresets.DataContext = _currentProfileSettings.ExistingUserProfileNames;
            // Selects the last user name; with an empty list this is -1, nothing is selected and
            // no name is prefilled.
            comboPresets.SelectedIndex = _currentProfileSettings.ExistingUserProfileNames.Count - 1;
            btnOK.DataContext = currentProfileSettings;
            if (_currentProfileSettings.ExistingUserProfileNames.Count > 0)
                _userPreset.Text = _currentProfileSettings.ExistingUserProfileNames[_currentProfileSettings.ExistingUserProfileNames.Count - 1];
            // Runs at background priority so it applies after the pending binding work; choosing
            // only makes sense with more than one name.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(delegate()
            {
                comboPresets.IsEnabled = _currentProfileSettings.ExistingUserProfileNames.Count > 1;
            }));
        }

        /// <summary>
        /// Closes the SaveDtsEqProfile window
        /// </summary>
        /// <param name="sender">SaveDtsEqProfile</param>
        /// <param name="e">RoutedEventArgs</param>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// OK button hit
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            _currentProfileSettings.ProfileName = _userPreset.Text;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Cancel button hit
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Combo box selection changed
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void comboPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initializing == true)
            {
                _userPreset.SelectAll();
                _initializing = false;
            }
            else
            {
                _userPreset.Text = comboPresets.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Text changed
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void _profileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Over the length limit the OK button is disabled and the entered name keeps its
            // previous state.
            if (_userPreset.Text.Length > GlobalDefinitions._presetNameLengthLimit)
            {
                btnOK.IsEnabled = false;
                return;
            }
            btnOK.IsEnabled = true;
            foreach (string profileName in _currentProfileSettings.ExistingUserProfileNames)
            {
                // Existing user names are matched exactly and accepted as an overwrite without
                // updating ProfileNameEntered.
                if (_userPreset.Text == profileName)
                {
                    return; // included in the list
                }
            }
            foreach (string profileName in _currentProfileSettings.ExistingProfileNames)
            {
                // Factory names are matched after trimming, so " Rock " is rejected when "Rock" is
                // a factory name.
                if (_userPreset.Text.Trim() == profileName)
                {
                    btnOK.IsEnabled = false;
                    return; //cannot be same as factory default settings
                }
            }
            // Only a new, allowed name reaches ProfileNameEntered; OK_Click separately stores the
            // untrimmed text as ProfileName.
            _currentProfileSettings.ProfileNameEntered = _userPreset.Text;
        }
    }
}
