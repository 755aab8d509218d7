/*
 * Drives the equalizer panel: a preset dropdown whose positions are read back as indexes into
 * DtsPresetListClient's list, and five band sliders loaded from the chosen preset's _dtsEq gains.
 * Connect wires the mediator messages and bindings and, once the dispatcher is idle, builds the
 * dropdown. After that, a selection change pushes gains into the sliders, moving a slider adds and
 * selects a temporary Custom entry, and saving adds or updates a user preset. The tri-state
 * comboPresetChanging field gates these paths against each other, and each Custom add or remove
 * touches the dropdown, the profile selector and _EQProfileMap together.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SmartAudio.Core;
using SmartAudio.AlreTra.Core;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;
using SmartAudio.Core.Client;
using SmartAudio.Core.Client.CnxtRender;
using SmartAudio.Core.Client.GalmerexRender;
using SmartAudio.Core.Mediator;
using Microsoft.Win32;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    /// <summary>
    /// Interaction logic for EqualizerHandlerDts.xaml
    /// </summary>
    public partial class EqualizerHandlerDts : Handler

    {
        private ListeningExperienceClient _listeningExperienceClient = null;
        private DtsPresetListClient _dtsPresets = null;
        public EqualizerPlugin _equalizerClient = null;
        /// <summary>
        /// Null means selection changes and slider messages are ignored: before the idle-time setup
        /// in Connect, and while Custom is selected in code. True means preset gains are being
        /// written to the sliders, so UserChangedSlider does nothing. False means idle and ready
        /// for both.
        /// </summary>
        bool? comboPresetChanging = null;

        public EqualizerHandlerDts()
            : base("Audio Enhancement Handler")
        {
            // A failure while loading the XAML is logged and swallowed, so the handler is still
            // constructed.
            try
            {
                this.InitializeComponent();
                gridDtsEqualizer.DataContext = ClientManager.Instance.Configuration.IsISST;
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.EqualizerHandlerDts()", Severity.Informational, e);
            }
        }

        /// <summary>
        /// Since the handle need more than one client objects and we support multiple channels, each channel has to pass
        /// down the reference. 
        /// </summary>
        /// <param name="objectToConnect"></param>
        /// <returns></returns>
        public override bool Connect(object objectToConnect)
        {
            // Any exception below is logged and stops setup at that point, yet Connect still
            // returns true.
            try
            {
                try
                {
                    // 'as' yields null rather than throwing when objectToConnect is another type.
                    // The later dereference of the field then throws into the outer catch.
                    _listeningExperienceClient = objectToConnect as ListeningExperienceClient;
                    DataContext = _listeningExperienceClient;
                }
                catch (Exception e)
                {
                    SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.AudioEnhancementHandler.Connect()", Severity.Informational, "Failed to initialize handler", e);
                }
                _equalizerClient = new EqualizerPlugin();
                _listeningExperienceClient = objectToConnect as ListeningExperienceClient;
                // Lets the client trigger ResetDefaults on this handler through its
                // RestoreEqDefaults delegate.
                _listeningExperienceClient.RestoreEqDefaults = new ListeningExperienceClient.ListeningExperienceEqualizerDefaults(ResetDefaults);
                // HeadphoneStateChanged carries a bool payload that is cast directly for
                // ChangeEqPreset; the other four messages ignore their parameter.
                ClientManager.Instance.Mediator.Register(Messages.HeadphoneStateChanged, param => ChangeEqPreset((bool)param));
                ClientManager.Instance.Mediator.Register(Messages.DefaultEndpointChanged, param => UpdateForEndpointChange());
                ClientManager.Instance.Mediator.Register(Messages.EqReset, param => UpdateEqProfilesDropdown());
                ClientManager.Instance.Mediator.Register(Messages.ResetDefaults, param => ResetSliderValue());
                ClientManager.Instance.Mediator.Register(Messages.UserChangedSlider, param => UserChangedSlider());
                // Connect starts all five bands with AlternateColor 0; UpdateForEndpointChange
                // switches them to 1.
                _equalizerClient._sliderBindings._band1Binding.AlternateColor = 0;
                _equalizerClient._sliderBindings._band2Binding.AlternateColor = 0;
                _equalizerClient._sliderBindings._band3Binding.AlternateColor = 0;
                _equalizerClient._sliderBindings._band4Binding.AlternateColor = 0;
                _equalizerClient._sliderBindings._band5Binding.AlternateColor = 0;
                // The preset list is loaded here, before the idle callback, so it exists when
                // UpdateEqProfilesDropdown reads it.
                _dtsPresets = new DtsPresetListClient();
                SetSliderContext();
                _equalizerText.DataContext = _listeningExperienceClient;
                comboProfiles.DataContext = _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector;
                // Runs once the dispatcher reaches ApplicationIdle. Only then does
                // comboPresetChanging leave null, so selection and slider events before this point
                // are ignored, and the dropdown is filled afterwards.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                      new Action(() =>
                      {
                          comboPresetChanging = false;
                          UpdateEqProfilesDropdown();
                      }));
                // gridEq's DataContext is a bool: true unless the DTS equalizer status equals
                // DTS_STATUS_INT.
                gridEq.DataContext = DTS.DTSEqualizer._dtsEqStatus != DTS.DTSStatus.DTS_STATUS_INT;
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.Connect()", Severity.Informational, "Failed to initialize handler", e);
            }
            return true;
        }

        /// <summary>
        /// Turns a manual slider move into the Custom preset. Custom is appended to the dropdown,
        /// the selector and _EQProfileMap (value 200) if absent, and is then selected.
        /// </summary>
        private void UserChangedSlider()
        {
            // Acts only when the flag is false, so gains written by a preset change (true) or
            // arriving before setup (null) do not switch the panel to Custom.
            if (comboPresetChanging == false && comboPresetChanging != null )
            {
                if (!comboProfiles.Items.Contains(HpLocalizableStrings.NamedStrings.Custom))
                {
                    comboProfiles.Items.Add(HpLocalizableStrings.NamedStrings.Custom);
                    _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.AddItem(HpLocalizableStrings.NamedStrings.Custom);
                    _listeningExperienceClient.GalmerexRenderClient._EQProfileMap.Add(HpLocalizableStrings.NamedStrings.Custom, 200);
                }
                // Null around the selection makes comboProfiles_SelectionChanged skip it.
                // Otherwise that handler would strip Custom again and reload preset gains.
                comboPresetChanging = null; 
                comboProfiles.SelectedItem = HpLocalizableStrings.NamedStrings.Custom;
                comboPresetChanging = false;
            }
        }
        /// <summary>
        /// Maps a stored preset name to its localized label. Normal and Flat share FlatLabel, None
        /// comes back as its label inside angle brackets, and any other name, such as a user
        /// preset, is returned unchanged.
        /// </summary>
        private string ConvertName(string name)
        {
            switch (name)
            {
                case "Normal":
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
                case "Flat":
                    return CnxtRenderLocalizableStrings.NamedStrings.FlatLabel;
                case "Classical":
                    return CnxtRenderLocalizableStrings.NamedStrings.ClassicalLabel;
                case "Jazz":
                    return CnxtRenderLocalizableStrings.NamedStrings.JazzLabel;
                case "Country":
                    return CnxtRenderLocalizableStrings.NamedStrings.CountryLabel;
                case "None":
                    return "<" + CnxtRenderLocalizableStrings.NamedStrings.NoneLabel + ">";
                default:
                    return name;
            }
        }

        /// <summary>
        /// Rebuilds the dropdown from _presetList in list order, so entry i names preset i. It then
        /// selects the preset whose ProfileId equals the selector's current id.
        /// </summary>
        private void UpdateEqProfilesDropdown()
        {
            int index = -1;
            comboProfiles.Items.Clear();
            // The rebuilt list has no Custom entry, so the selector and the map drop it too.
            _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.RemoveItem(HpLocalizableStrings.NamedStrings.Custom);
            _listeningExperienceClient.GalmerexRenderClient._EQProfileMap.Remove(HpLocalizableStrings.NamedStrings.Custom);

            foreach (DtsEqualizerClient preset in _dtsPresets._presetList)
            {
                string i18nName = ConvertName(preset.ProfileName);
                // An empty localized label falls back to the raw ProfileName.
                comboProfiles.Items.Add(i18nName != string.Empty ? i18nName : preset.ProfileName);

                // If several presets match, the last one wins. For example, list ids 0, 1 and 100
                // with current id 100 give index 2.
                if (_listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.CurrentEQProfileID() == preset.ProfileId)
                    index = comboProfiles.Items.Count - 1;
            }
            // With no match, index stays -1 and the first entry is selected.
            comboProfiles.SelectedIndex = index < comboProfiles.Items.Count && index != -1 ? index : 0;
        }

        /// <summary>
        /// Unbinding and rebinding the band controls makes them re-read their bindings after
        /// AlternateColor moves to 1.
        /// </summary>
        private void UpdateForEndpointChange()
        {
            ClearSliderContext();
            _equalizerClient._sliderBindings._band1Binding.AlternateColor = 1;
            _equalizerClient._sliderBindings._band2Binding.AlternateColor = 1;
            _equalizerClient._sliderBindings._band3Binding.AlternateColor = 1;
            _equalizerClient._sliderBindings._band4Binding.AlternateColor = 1;
            _equalizerClient._sliderBindings._band5Binding.AlternateColor = 1;
            SetSliderContext();
        }

        /// <summary>
        /// Handles the ResetDefaults message by writing the five gains back into the sliders, in
        /// order from 100 Hz to 10 kHz. The flag is true meanwhile, so UserChangedSlider stays
        /// quiet.
        /// </summary>
        private void ResetSliderValue()
        {
            comboPresetChanging = true;
            ClearSliderContext();
            // Contains is a substring test, so an empty selection, or any entry whose text
            // includes the Custom label, takes the fallback below. The SelectedIndex lookup relies
            // on dropdown position matching _presetList position.
            if (comboProfiles.SelectedIndex != -1 && !comboProfiles.SelectedItem.ToString().Contains(HpLocalizableStrings.NamedStrings.Custom))
            {
                _equalizerClient._audioEqualizer._slider100Hz.SetVolume(_dtsPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[0]);
                _equalizerClient._audioEqualizer._slider300Hz.SetVolume(_dtsPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[1]);
                _equalizerClient._audioEqualizer._slider1KHz.SetVolume(_dtsPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[2]);
                _equalizerClient._audioEqualizer._slider3KHz.SetVolume(_dtsPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[3]);
                _equalizerClient._audioEqualizer._slider10KHz.SetVolume(_dtsPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[4]);
            }
            else
            {
                // The fallback reads a fresh client for the Custom2 preset when
                // AudioEnhancement._isHeadphone is set, otherwise for Custom1.
                DtsEqualizerClient dtsEq = null;
                if (AudioEnhancement._isHeadphone)
                    dtsEq = new DtsEqualizerClient((byte)GalmerexEQPresetMap.EqualizerPreset.Custom2);
                else
                    dtsEq = new DtsEqualizerClient((byte)GalmerexEQPresetMap.EqualizerPreset.Custom1);
                _equalizerClient._audioEqualizer._slider100Hz.SetVolume(dtsEq._dtsEq[0]);
                _equalizerClient._audioEqualizer._slider300Hz.SetVolume(dtsEq._dtsEq[1]);
                _equalizerClient._audioEqualizer._slider1KHz.SetVolume(dtsEq._dtsEq[2]);
                _equalizerClient._audioEqualizer._slider3KHz.SetVolume(dtsEq._dtsEq[3]);
                _equalizerClient._audioEqualizer._slider10KHz.SetVolume(dtsEq._dtsEq[4]);
            }
            SetSliderContext();
            comboPresetChanging = false;
        }

        /// <summary>
        /// Tells the selector the headphone state, then selects the dropdown entry matching the
        /// localized name of the selector's SelectedItem. That selection goes through
        /// comboProfiles_SelectionChanged, which loads the preset's gains when the flag is not
        /// null. On any exception the first entry is selected instead.
        /// </summary>
        private void ChangeEqPreset(bool isHeadphones)
        {
            try
            {
                _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.IsHeadphones = isHeadphones;
                comboProfiles.SelectedItem = ConvertName(_listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem);
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience.Connect()", Severity.Informational, "Failed to set user defined preset", e);
                comboProfiles.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Applies a newly selected preset, but is ignored while the flag is null or nothing is
        /// selected.
        /// </summary>
        private void comboProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboPresetChanging != null && comboProfiles.SelectedItem != null)
            {
                // A real preset was chosen, so the temporary Custom entry is dropped from all
                // three places.
                if (comboProfiles.Items.Contains(HpLocalizableStrings.NamedStrings.Custom))
                {
                    comboProfiles.Items.Remove(HpLocalizableStrings.NamedStrings.Custom);
                    _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.RemoveItem(HpLocalizableStrings.NamedStrings.Custom);
                    _listeningExperienceClient.GalmerexRenderClient._EQProfileMap.Remove(HpLocalizableStrings.NamedStrings.Custom);
                }
                // Keeping the flag true while the gains are written stops UserChangedSlider from
                // bringing Custom back.
                comboPresetChanging = true; 
                if (comboProfiles.Items.Count > 0)
                {
                    _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem = comboProfiles.SelectedItem.ToString();
                    ClearSliderContext();
                    int index = -1;
                    // Finds the first position holding the selected text, and that position
                    // indexes _presetList. For example, picking the third entry loads
                    // _presetList[2]._dtsEq into the five sliders.
                    for (int count = 0; count < comboProfiles.Items.Count; count++)
                    {
                        if (String.Compare(comboProfiles.SelectedItem.ToString(), comboProfiles.Items[count].ToString()) == 0)
                        {
                            index = count;
                            break;
                        }
                    }
                    if (index != -1)
                    {
                        _equalizerClient._audioEqualizer._slider100Hz.SetVolume(_dtsPresets._presetList[index]._dtsEq[0]);
                        _equalizerClient._audioEqualizer._slider300Hz.SetVolume(_dtsPresets._presetList[index]._dtsEq[1]);
                        _equalizerClient._audioEqualizer._slider1KHz.SetVolume(_dtsPresets._presetList[index]._dtsEq[2]);
                        _equalizerClient._audioEqualizer._slider3KHz.SetVolume(_dtsPresets._presetList[index]._dtsEq[3]);
                        _equalizerClient._audioEqualizer._slider10KHz.SetVolume(_dtsPresets._presetList[index]._dtsEq[4]);
                    }
                    SetSliderContext();
                }
                comboPresetChanging = false; 
            }
            
        }
        /// <summary>
        /// Detaches the five band controls. It is paired with SetSliderContext around every batch
        /// of SetVolume calls.
        /// </summary>
        private void ClearSliderContext()
        {
            _EqBandGain1.DataContext = null;
            _EqBandGain2.DataContext = null;
            _EqBandGain3.DataContext = null;
            _EqBandGain4.DataContext = null;
            _EqBandGain5.DataContext = null;
        }

        /// <summary>
        /// Rebinds each band control to its binding object. The DataContext change makes WPF
        /// re-evaluate the displayed values.
        /// </summary>
        private void SetSliderContext()
        {
            _EqBandGain1.DataContext = _equalizerClient._sliderBindings._band1Binding;
            _EqBandGain2.DataContext = _equalizerClient._sliderBindings._band2Binding;
            _EqBandGain3.DataContext = _equalizerClient._sliderBindings._band3Binding;
            _EqBandGain4.DataContext = _equalizerClient._sliderBindings._band4Binding;
            _EqBandGain5.DataContext = _equalizerClient._sliderBindings._band5Binding;
        }

        private void btnDefaultProfile_Click(object sender, RoutedEventArgs e)
        {
            ResetDefaults();
        }

        /// <summary>
        /// Opens the save dialog through the profile selector, which receives the dialog and its
        /// SetProfileSettings callback before OnEQSaveSettings runs.
        /// </summary>
        private void _saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveDtsEqProfile saveSettingsDlg = new SaveDtsEqProfile();
                saveSettingsDlg.Owner = Window.GetWindow(this);
                _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.PresetDialog = saveSettingsDlg;
                _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.PresetCallback = saveSettingsDlg.SetProfileSettings;
                var newPreset = _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.OnEQSaveSettings();
                {
                    // True means a new preset: the selector's name is appended to the dropdown,
                    // and AddUserItem appends a matching entry with the next user id, keeping
                    // positions aligned. False updates the existing preset that has the current
                    // profile id.
                    if (newPreset != null && (bool)newPreset)
                    {
                        comboProfiles.Items.Add(_listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem);
                        _dtsPresets.AddUserItem();
                    }
                    else if (newPreset == false)
                        _dtsPresets.UpdateEQ(_listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.CurrentEQProfileID());
                    // Any non-null result selects the saved name and removes Custom everywhere;
                    // null leaves the panel unchanged.
                    if( newPreset != null)
                    {
                        comboProfiles.SelectedItem = _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem;
                        _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.FirePropertyChanged("SelectedItem");
                        comboProfiles.Items.Remove(HpLocalizableStrings.NamedStrings.Custom);
                        _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.RemoveItem(HpLocalizableStrings.NamedStrings.Custom);
                        _listeningExperienceClient.GalmerexRenderClient._EQProfileMap.Remove(HpLocalizableStrings.NamedStrings.Custom);
                    }
                }
            }
            catch(Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.ListeningExperience._saveButton_Click()", Severity.Informational, ex);
            }
        }

        /// <summary>
        /// Selects the first entry in both the dropdown and the selector, and the dropdown change
        /// reaches comboProfiles_SelectionChanged to load its gains. It is reached from the Default
        /// button and from the client's RestoreEqDefaults delegate. It does nothing before Connect
        /// sets the client or while the dropdown is empty.
        /// </summary>
        public void ResetDefaults()
        {
            try
            {
                if (_listeningExperienceClient != null)
                {
                    if (comboProfiles.Items.Count > 0)
                    {
                        comboProfiles.SelectedItem = comboProfiles.Items[0].ToString();
                        _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem = comboProfiles.Items[0].ToString();
                        _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.FirePropertyChanged("SelectedItem");
                        SetSliderContext();
                    }
                }
            }
            catch (Exception e)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.Client.MixerPage.RecordingExperienceClientHandler.ResetDefaults()", Severity.Informational, e);
            }
        }
    }
}
