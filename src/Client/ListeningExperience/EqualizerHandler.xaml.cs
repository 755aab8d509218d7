/*
 * Ties the equalizer page to the render client's band and preset data and keeps the preset combo
 * box, the ten gain sliders and the save button in step. Connect binds each slider to a band and
 * registers mediator callbacks. It then defers the first dropdown build until the UI is idle. The
 * tri-state comboPresetChanging field guards against feedback between the handlers. While it is
 * null, combo selection changes are ignored. While it is true, slider-change messages are ignored,
 * so a preset being applied does not flip the selection to Custom. Slider edits mark the profile
 * as custom, and SaveCustom persists it under a fixed name and id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Client.Animators;
using SmartAudio.Core.Client.CnxtRender;
using SmartAudio.Core.Client.GalmerexRender;

using Translations = SmartAudio.Localization.Properties.Resources;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    public partial class EqualizerHandler : Handler
    {
        private ListeningExperienceClient _listeningExperienceClient;
        /// <summary>
        /// Starts null so neither selection changes nor slider messages act until Connect's idle
        /// callback sets it to false.
        /// </summary>
        private bool? comboPresetChanging = null;
        /// <summary>
        /// Set by slider edits; SaveCustom only writes the custom profile while this is true (or on
        /// restore), then clears it.
        /// </summary>
        private bool _isCustomProfile = false;
        /// <summary>
        /// Unlocalized name passed to the save call; ConvertName turns it into the label shown in
        /// the list.
        /// </summary>
        private string _nameCustom = "Custom";
        /// <summary>
        /// Id stored in the profile maps for the custom entry; UpdateEqProfilesDropdown looks for
        /// it to decide whether the entry must be created.
        /// </summary>
        private uint _idCustom = 100;

        public EqualizerHandler()
            : base("Audio Enhancement Handler")
        {
            try
            {
                InitializeComponent();

                // The grid's bindings receive true when the configuration is not ISST and false
                // otherwise.
                this.gridCallarioEq.DataContext = !ClientManager.Instance.Configuration.IsISST;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.EqualizerHandler()", Severity.Error, ex);
            }
        }

        public override bool Connect(object objectToConnect)
        {
            int i;
            try
            {
                this._listeningExperienceClient = objectToConnect as ListeningExperienceClient;
                this._listeningExperienceClient.RestoreEqDefaults = ResetDefaults;
                // The EqPreset message carries a bool that is passed on as the headphone flag.
                _listeningExperienceClient.ClientManager.Mediator.Register(SmartAudio.Core.Mediator.Messages.EqPreset, param => ChangeEqPreset((bool)param));
                _listeningExperienceClient.ClientManager.Mediator.Register(SmartAudio.Core.Mediator.Messages.UpdateEqDropDown, param => UpdateEqProfilesDropdown());
                _listeningExperienceClient.ClientManager.Mediator.Register(SmartAudio.Core.Mediator.Messages.UserChange, param => UserChangedSlider());

                // When bands exist, ten are expected, one per _BandGain slider, since the loop and
                // the bindings index 0 through 9.
                if (_listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands.Count > 0)
                {
                    for(i = 0; i <= 9; i++)
                    {
                        _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[i].AlternateColor = 0;
                    }
                    _BandGain1.DataContext = _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[0];
                    _BandGain2.DataContext = _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[1];
                    _BandGain3.DataContext = _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[2];
                    _BandGain4.DataContext = _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[3];
                    _BandGain5.DataContext = _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[4];
                    _BandGain6.DataContext = _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[5];
                    _BandGain7.DataContext = _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[6];
                    _BandGain8.DataContext = _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[7];
                    _BandGain9.DataContext = _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[8];
                    _BandGain10.DataContext = _listeningExperienceClient.GalmerexRenderClient._CnxtEqualizerClient.ExistingBands[9];
                }

                this._equalizerText.DataContext = this._listeningExperienceClient;
                this.comboProfiles.DataContext = _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector;

                // Deferred to ApplicationIdle so the initial bindings settle first; until then
                // comboPresetChanging stays null and the combo and slider handlers do nothing.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (System.Action)delegate()
                    {
                        this.comboPresetChanging = false;
                        UpdateEqProfilesDropdown();
                    });
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.Connect()", Severity.Error, "Failed to initialize handler", ex);
            }
            // Returns true even when setup failed and was only logged.
            return true;
        }
        /// <summary>
        /// Switches the combo to Custom after the user moves a slider, but only while no preset
        /// change is in progress.
        /// </summary>
        private void UserChangedSlider()
        {
            if (this.comboPresetChanging == false)
            {
                try
                {
                    // Null makes comboProfiles_SelectionChanged ignore the selection set on the
                    // next line, so the selector keeps the user's band values instead of loading a
                    // preset.
                    this.comboPresetChanging = null;
                    comboProfiles.SelectedItem = HpLocalizableStrings.NamedStrings.Custom;
                    this._isCustomProfile = true;
                    this._saveButton.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.UserChangedSlider()", Severity.Error, ex);
                }
                // Restored outside the try so the guard is released even if the selection or
                // visibility change throws.
                this.comboPresetChanging = false;
            }
        }

        /// <summary>
        /// Maps a stored preset name to its localized label; "Normal" and "Flat" share the flat
        /// label, and any unlisted name yields an empty string.
        /// </summary>
        private String ConvertName(String name)
        {
            switch (name)
            {
                case "Normal":
                case "Flat":
                    return CnxtRenderLocalizableStrings.NamedStrings.FlatLabel;
                case "Music":
                    return CnxtRenderLocalizableStrings.NamedStrings.MusicLabel;
                case "Movies":
                    return CnxtRenderLocalizableStrings.NamedStrings.MovieLabel;
                case "Voice":
                    return CnxtRenderLocalizableStrings.NamedStrings.VoiceLabel;
                case "Gaming":
                    return CnxtRenderLocalizableStrings.NamedStrings.GameLabel;
                case "Pop":
                    return CnxtRenderLocalizableStrings.NamedStrings.PopLabel;
                case "Live":
                    return CnxtRenderLocalizableStrings.NamedStrings.LiveLabel;
                case "Club":
                    return CnxtRenderLocalizableStrings.NamedStrings.ClubLabel;
                case "Rock":
                    return CnxtRenderLocalizableStrings.NamedStrings.RockLabel;
                case "Bass":
                    return CnxtRenderLocalizableStrings.NamedStrings.BassLabel;
                case "Treble":
                    return CnxtRenderLocalizableStrings.NamedStrings.TrebleLabel;
                case "Vocal":
                    return CnxtRenderLocalizableStrings.NamedStrings.VocalLabel;
                case "Classical":
                    return CnxtRenderLocalizableStrings.NamedStrings.ClassicalLabel;
                case "Jazz":
                    return CnxtRenderLocalizableStrings.NamedStrings.JazzLabel;
                case "Country":
                    return CnxtRenderLocalizableStrings.NamedStrings.CountryLabel;
                case "None":
                    return CnxtRenderLocalizableStrings.NamedStrings.NoneLabel;
                case "Custom":
                    return CnxtRenderLocalizableStrings.NamedStrings.CustomLabel;
            }
            return string.Empty;
        }

        /// <summary>
        /// Rebuilds the combo from the profile map, selects the entry matching the selector's
        /// current profile id, and adds the custom entry once if the map lacks id 100.
        /// </summary>
        private void UpdateEqProfilesDropdown()
        {
            bool isHasCustom = false;
            int selectIndex = -1;
            // Clearing leaves SelectedItem null, which comboProfiles_SelectionChanged skips.
            this.comboProfiles.Items.Clear();
            foreach (var eqMap in _listeningExperienceClient.GalmerexRenderClient._EQProfileMap)
            {
                // Checked before the Custom1/Custom2 filter, so a custom entry is detected whether
                // or not it is listed.
                if (eqMap.Value == this._idCustom)
                    isHasCustom = true;
                if (eqMap.Value != (byte)GalmerexEQPresetMap.EqualizerPreset.Custom1 && eqMap.Value != (byte)GalmerexEQPresetMap.EqualizerPreset.Custom2)
                {
                    this.comboProfiles.Items.Add(eqMap.Key);
                    // selectIndex records the combo position of the current profile. For example,
                    // with map entries A, Custom1, B and the current id equal to B's, the combo
                    // holds A, B and selectIndex is 1.
                    if (this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.CurrentEQProfileID() == eqMap.Value)
                        selectIndex = this.comboProfiles.Items.Count - 1;
                }
            }
            // Profile id 200 is treated as user-edited bands, so Custom is selected through the
            // slider path rather than by index.
            if (this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.CurrentEQProfileID() == 200)
            {
                this.UserChangedSlider();
            }
            else
            {
                // Falls back to the first entry when the current profile id was not found.
                this.comboProfiles.SelectedIndex = (selectIndex < this.comboProfiles.Items.Count) && (selectIndex != -1) ? selectIndex : 0;
            }

            if (!isHasCustom)
            {
                var customName = this.ConvertName(this._nameCustom);
                // The localized custom name goes into the selector's items, the profile map, the
                // user items and the user map, all under id 100.
                this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.AddItem(customName);
                this._listeningExperienceClient.GalmerexRenderClient._EQProfileMap.Add(customName, (ushort)this._idCustom);
                this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.AddUserItem(customName);
                this._listeningExperienceClient.GalmerexRenderClient._EQUserProfileMap.Add(customName, (ushort)this._idCustom);
                // The name is appended to the combo only if the save succeeds, which leaves Custom
                // as the last item.
                if (this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.OnEQSaveSettingsEx(this._nameCustom, this._idCustom, false) == true)
                {
                    this.comboProfiles.Items.Add(customName);
                }
            }
        }

        /// <summary>
        /// Applies a headphone or speaker switch to the selector, then mirrors the selector's
        /// resulting item into the combo.
        /// </summary>
        private void ChangeEqPreset(bool isHeadphones)
        {
            try
            {
                this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.IsHeadphones = isHeadphones;
                
                this.comboProfiles.SelectedItem = this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem;
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.ChangeEqPreset()", Severity.Error, "Failed to set user defined preset", ex);
                // On failure the combo falls back to its first entry.
                this.comboProfiles.SelectedIndex = 0;                
            }
        }

        /// <summary>
        /// Holds the guard at true so band values refreshed for the new endpoint do not flag the
        /// profile as custom. Any pending custom edits are saved with the endpoint flag before the
        /// refresh.
        /// </summary>
        private void UpdateForEndpointChange()
        {
            this.comboPresetChanging = true;
            this.SaveCustom(true, false);
            this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.RefreshBandValue();
            this.comboPresetChanging = false;
        }

        private void comboProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips changes while the guard is null (before Connect's idle callback, or while
            // UserChangedSlider selects Custom) and when the selection was cleared.
            if (this.comboPresetChanging.HasValue && this.comboProfiles.SelectedItem != null)
            {
                // True makes UserChangedSlider ignore the slider moves caused by the selector
                // loading the chosen preset's bands.
                this.comboPresetChanging = true;

                if (this.comboProfiles.Items.Count > 0)
                {
                    this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem = (this.comboProfiles.SelectedItem).ToString();
                }

                // The save button is shown only for the last item, which is where the custom entry
                // is appended.
                if (this.comboProfiles.SelectedIndex == this.comboProfiles.Items.Count - 1)
                    this._saveButton.Visibility = Visibility.Visible;
                else
                    this._saveButton.Visibility = Visibility.Collapsed;

                this.comboPresetChanging = false;
            }
        }

        private void btnDefaultProfile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ResetDefaults();
        }

        private void _saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SaveCustom(false, false);
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience._saveButton_Click()", Severity.Error, ex);
            }
        }


        /// <summary>
        /// Also invoked through RestoreEqDefaults, which Connect assigns. Does nothing before
        /// Connect or while the combo is empty.
        /// </summary>
        public void ResetDefaults()
        {
            try
            {
                if (this._listeningExperienceClient != null && this.comboProfiles.Items.Count > 0)
                {
                    this.comboProfiles.SelectedItem = this.comboProfiles.Items[0].ToString();
                    this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem = this.comboProfiles.Items[0].ToString();
                    // Raised explicitly so bindings refresh even when the selector already held
                    // the first item.
                    this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.FirePropertyChanged("SelectedItem");
                }
                
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.ResetDefaults()", Severity.Error, ex);
            }
        }

        /// <summary>
        /// Writes the current bands as the custom profile only when edits are pending or a restore
        /// is requested. Clearing the flag stops repeat saves until the next slider change.
        /// </summary>
        private void SaveCustom(bool isEndpointChanged, bool isRestoreDefault)
        {
            if (this._isCustomProfile || isRestoreDefault)
            {
                this._listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.OnEQSaveSettingsEx(this._nameCustom, this._idCustom, isEndpointChanged);
                this._isCustomProfile = false;
            }
        }
    }
}
