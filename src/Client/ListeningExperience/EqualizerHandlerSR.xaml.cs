/*
 * Drives the equalizer panel, which is a profile dropdown and band sliders kept in step with a
 * preset list and a profile selector on the listening-experience client. Connect wires the handler
 * to that client and to mediator messages for preset, endpoint, profile-list, reset and slider
 * events. Once the application is idle, it fills the dropdown. Choosing a dropdown entry copies
 * that preset's band gains onto the sliders, while moving a slider by hand adds a temporary Custom
 * entry and selects it. The tri-state comboPresetChanging field decides which of these reactions
 * may run, and the band controls are detached and reattached around every batch of gain writes.
 */
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.Core.Client.GalmerexRender;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;
using SmartAudio.Localization;
using SmartAudio.SoundResearch;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static SmartAudio.AlreTra.Client.ListeningExperience.ListeningExperienceClient;
using GalmerexRenderLocalizableStrings = SmartAudio.Core.Client.CnxtRender.CnxtRenderLocalizableStrings;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{

    public partial class EqualizerHandlerSR : SmartAudio.Core.Handler
    {
        /// <summary>
        /// Instance of Listening Experience client needed to communicate with the driver.
        /// </summary>
        private ListeningExperienceClient _listeningExperienceClient;
        /// <summary>
        /// Preset list whose order matches the dropdown's item order, so a dropdown index also
        /// indexes _presetList.
        /// </summary>
        private DtsPresetListClient _srPresets;


        /// <summary>
        /// Holds the band slider bindings and the equalizer sliders whose gains are written with
        /// SetVolume.
        /// </summary>
        public EqualizerPlugin _equalizerClient;

        /// <summary>
        /// Null means selection changes are ignored (during load, or while Custom is being
        /// selected), true means a preset is being applied, and false means idle, where slider
        /// moves count as user edits.
        /// </summary>
        private bool? comboPresetChanging = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="EqualizerHandlerSR"/> class.
        /// </summary>
        public EqualizerHandlerSR()
            : base("Audio Enhancement Handler")
        {
            try
            {
                InitializeComponent();
                // The grid's bindings get only the IsISST flag as their context.
                gridEqualizer.DataContext = ClientManager.Instance.Configuration.IsISST;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so construction does not fail to the caller.
                SmartAudioLog.Log(MethodInfo.Get(), Severity.Error, ex);
            }
        }

        /// <summary>
        /// This function should be overridden to handle connecting the
        /// the handler to data objects for data-binding.
        /// </summary>
        /// <param name="objectToConnect">Instance of ListeningExperienceClient that needs to be passed into this handler for communication with the driver.</param>
        public override bool Connect(object objectToConnect)
        {
            try
            {
                try
                {
                    // The as cast yields null for any other type instead of throwing.
                    _listeningExperienceClient = objectToConnect as ListeningExperienceClient;
                    DataContext = _listeningExperienceClient;
                }
                catch (Exception ex)
                {
                    SmartAudioLog.Log(MethodInfo.Get(), Severity.Error, "Failed to initialize handler", ex);
                }

                _equalizerClient = new EqualizerPlugin();

                _listeningExperienceClient = objectToConnect as ListeningExperienceClient;
                // Lets the client call ResetDefaults when the equalizer defaults must be restored.
                _listeningExperienceClient.RestoreEqDefaults = new ListeningExperienceEqualizerDefaults(ResetDefaults);

                // The EQPresetChange payload must be a bool giving the headphone state, or the
                // cast throws inside the callback.
                ClientManager.Instance.Mediator.Register(SmartAudio.Core.Mediator.Messages.EQPresetChange, (param) =>
                {
                    ChangeEqPreset((bool)param);
                });

                ClientManager.Instance.Mediator.Register(SmartAudio.Core.Mediator.Messages.EndpointChange, (param) =>
                {
                    UpdateForEndpointChange();
                });
                ClientManager.Instance.Mediator.Register(SmartAudio.Core.Mediator.Messages.EQProfilesUpdate, (param) =>
                {
                    UpdateEqProfilesDropdown();
                });
                ClientManager.Instance.Mediator.Register(SmartAudio.Core.Mediator.Messages.ResetSliders, (param) =>
                {
                    ResetSliderValue();
                });
                ClientManager.Instance.Mediator.Register(SmartAudio.Core.Mediator.Messages.SliderUpdate, (param) =>
                {
                    UserChangedSlider();
                });
                
                // Band bindings get the teal colour before they are attached, and
                // UpdateForEndpointChange repeats this.
                _equalizerClient._sliderBindings._band1Binding.AlternateColor = AlternateColor.Teal;
                _equalizerClient._sliderBindings._band2Binding.AlternateColor = AlternateColor.Teal;
                _equalizerClient._sliderBindings._band3Binding.AlternateColor = AlternateColor.Teal;
                _equalizerClient._sliderBindings._band4Binding.AlternateColor = AlternateColor.Teal;
                _equalizerClient._sliderBindings._band5Binding.AlternateColor = AlternateColor.Teal;

                // Must exist before the idle callback below fills the dropdown from its list.
                _srPresets = new DtsPresetListClient();

                //init slider bindings
                SetSliderContext();

                _equalizerText.DataContext = _listeningExperienceClient;
                comboProfiles.DataContext = _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector;

                // Deferred to idle priority, so comboPresetChanging stays null until this runs and
                // selection changes during loading are ignored. Setting it to false first lets the
                // selection made by UpdateEqProfilesDropdown load that preset's gains.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    comboPresetChanging = false;
                    UpdateEqProfilesDropdown();
                }));

                // gridEq binds to true only when the equalizer status is known.
                gridEq.DataContext = (SoundResearchEqualizer._srEqStatus != SoundResearchEqualizer.SoundResearchEqStatus.Unknown);
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log(MethodInfo.Get(), Severity.Error, "Failed to initialize handler", ex);
            }

            // Returns true whether or not the setup above succeeded, because errors are only
            // logged.
            return true; 
        }

        /// <summary>
        /// Runs on each SliderUpdate message. A slider move counts as a user edit only in the idle
        /// (false) state; it is ignored while a preset is being applied (true) or during load
        /// (null).
        /// </summary>
        private void UserChangedSlider()
        {
            if(comboPresetChanging == false)
            {
                if (!comboProfiles.Items.Contains(HpLocalizableStrings.NamedStrings.Custom))
                {
                    comboProfiles.Items.Add(HpLocalizableStrings.NamedStrings.Custom);
                    _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.AddItem(HpLocalizableStrings.NamedStrings.Custom);
                    // Custom enters the map with id 200, and the Contains check above keeps it
                    // from being added twice.
                    _listeningExperienceClient.GalmerexRenderClient._EQProfileMap.Add(HpLocalizableStrings.NamedStrings.Custom, 200);
                }
                
                // Null during this selection makes comboProfiles_SelectionChanged return at once,
                // so it neither removes Custom nor overwrites the user's slider values with preset
                // gains.
                comboPresetChanging = null;
                comboProfiles.SelectedItem = HpLocalizableStrings.NamedStrings.Custom;
                comboPresetChanging = false;
            }
        }

        /// <summary>
        /// Maps a stored profile name to its label. Normal and Flat both give the flat label, None
        /// is shown in angle brackets, and any other name, such as a user preset "MyPreset", passes
        /// through unchanged.
        /// </summary>
        private string ConvertName(string name)
        {
            switch (name)
            {
                case "Normal":
                case "Flat":
                    return GalmerexRenderLocalizableStrings.NamedStrings.FlatLabel;
                case "Music":
                    return GalmerexRenderLocalizableStrings.NamedStrings.MusicLabel;
                case "Movies":
                    return GalmerexRenderLocalizableStrings.NamedStrings.MovieLabel;
                case "Voice":
                    return GalmerexRenderLocalizableStrings.NamedStrings.VoiceLabel;
                case "Gaming":
                    return GalmerexRenderLocalizableStrings.NamedStrings.GameLabel;
                case "Pop":
                    return GalmerexRenderLocalizableStrings.NamedStrings.PopLabel;
                case "Live":
                    return GalmerexRenderLocalizableStrings.NamedStrings.LiveLabel;
                case "Club":
                    return GalmerexRenderLocalizableStrings.NamedStrings.ClubLabel;
                case "Rock":
                    return GalmerexRenderLocalizableStrings.NamedStrings.RockLabel;
                case "Bass":
                    return GalmerexRenderLocalizableStrings.NamedStrings.BassLabel;
                case "Treble":
                    return GalmerexRenderLocalizableStrings.NamedStrings.TrebleLabel;
                case "Vocal":
                    return GalmerexRenderLocalizableStrings.NamedStrings.VocalLabel;
                case "Classical":
                    return GalmerexRenderLocalizableStrings.NamedStrings.ClassicalLabel;
                case "Jazz":
                    return GalmerexRenderLocalizableStrings.NamedStrings.JazzLabel;
                case "Country":
                    return GalmerexRenderLocalizableStrings.NamedStrings.CountryLabel;
                case "None":
                    return "<" + GalmerexRenderLocalizableStrings.NamedStrings.NoneLabel + ">";
                default:
                    return name;
            }
        }

        /// <summary>
        /// Rebuilds the dropdown so that item i shows _srPresets._presetList[i]. The slider code
        /// indexes the preset list by the dropdown's SelectedIndex, so it depends on this match.
        /// </summary>
        private void UpdateEqProfilesDropdown()
        {
            int selectedIndex = -1;

            // Clearing drops the selection, and the resulting event is skipped because
            // SelectedItem is then null.
            comboProfiles.Items.Clear();
            // The rebuilt list has no Custom entry, so the selector and the map drop it too.
            _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.RemoveItem(HpLocalizableStrings.NamedStrings.Custom);
            _listeningExperienceClient.GalmerexRenderClient._EQProfileMap.Remove(HpLocalizableStrings.NamedStrings.Custom);
            string tempName = "";
            foreach (var item in _srPresets._presetList)
            {
                tempName = ConvertName(item.ProfileName);
                // An empty label falls back to the raw profile name.
                comboProfiles.Items.Add(tempName != string.Empty ? tempName : item.ProfileName);

                // Remembers the position of the preset whose id equals the selector's current
                // profile. For presets with ids 0, 1 and 5 and a current id of 5, selectedIndex
                // becomes 2.
                if (_listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.CurrentEQProfileID() == item.ProfileId)
                {
                    selectedIndex = comboProfiles.Items.Count - 1;
                }
            }

            // Falls back to the first entry when no id matched. The assignment raises
            // SelectionChanged, which loads that preset's gains when comboPresetChanging is not
            // null.
            comboProfiles.SelectedIndex = (selectedIndex != -1 && selectedIndex < comboProfiles.Items.Count) ? selectedIndex : 0;
        }

        /// <summary>
        /// Runs on EndpointChange. Detaching and reattaching the five band controls makes them
        /// rebind after the colours are set again.
        /// </summary>
        private void UpdateForEndpointChange()
        {
            ClearSliderContext();
            _equalizerClient._sliderBindings._band1Binding.AlternateColor = AlternateColor.Teal;
            _equalizerClient._sliderBindings._band2Binding.AlternateColor = AlternateColor.Teal;
            _equalizerClient._sliderBindings._band3Binding.AlternateColor = AlternateColor.Teal;
            _equalizerClient._sliderBindings._band4Binding.AlternateColor = AlternateColor.Teal;
            _equalizerClient._sliderBindings._band5Binding.AlternateColor = AlternateColor.Teal;
            SetSliderContext();
        }

        private void ResetSliderValue()
        {
            // True blocks UserChangedSlider while SetVolume moves the sliders, so the reset is not
            // taken for a user edit.
            comboPresetChanging = true;

            ClearSliderContext();
            // SelectedIndex is tested first so ToString is never called on a null selection.
            // Contains is a substring match, so any label that includes the Custom text takes the
            // custom branch.
            if (comboProfiles.SelectedIndex != -1 && (!comboProfiles.SelectedItem.ToString().Contains(HpLocalizableStrings.NamedStrings.Custom)))
            {
                // Gains come from the preset at the dropdown's selected position, with band n
                // using _dtsEq[n-1].
                _equalizerClient._audioEqualizer._sliderBand1.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[0]);
                _equalizerClient._audioEqualizer._sliderBand2.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[1]);
                _equalizerClient._audioEqualizer._sliderBand3.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[2]);
                _equalizerClient._audioEqualizer._sliderBand4.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[3]);
                _equalizerClient._audioEqualizer._sliderBand5.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[4]);
                // Bands six to ten are written only when ten bands are enabled, and _dtsEq then
                // needs at least ten entries.
                if (ClientManager.Instance.Configuration.EnableISST10Bands)
                {
                    _equalizerClient._audioEqualizer._sliderBand6.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[5]);
                    _equalizerClient._audioEqualizer._sliderBand7.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[6]);
                    _equalizerClient._audioEqualizer._sliderBand8.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[7]);
                    _equalizerClient._audioEqualizer._sliderBand9.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[8]);
                    _equalizerClient._audioEqualizer._sliderBand10.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[9]);
                }
            }
            else
            {
                DtsEqualizerClient _curEQ = null;
                // With Custom selected or nothing selected, gains come from the Custom2 preset for
                // headphones and from Custom1 otherwise.
                if (AudioEnhancement._isHeadphone)
                {
                    _curEQ = new DtsEqualizerClient((byte)GalmerexEQPresetMap.EqualizerPreset.Custom2);
                }
                else
                {
                    _curEQ = new DtsEqualizerClient((byte)GalmerexEQPresetMap.EqualizerPreset.Custom1);
                }
                
                _equalizerClient._audioEqualizer._sliderBand1.SetVolume(_curEQ._dtsEq[0]);
                _equalizerClient._audioEqualizer._sliderBand2.SetVolume(_curEQ._dtsEq[1]);
                _equalizerClient._audioEqualizer._sliderBand3.SetVolume(_curEQ._dtsEq[2]);
                _equalizerClient._audioEqualizer._sliderBand4.SetVolume(_curEQ._dtsEq[3]);
                _equalizerClient._audioEqualizer._sliderBand5.SetVolume(_curEQ._dtsEq[4]);
                if (ClientManager.Instance.Configuration.EnableISST10Bands)
                {
                    _equalizerClient._audioEqualizer._sliderBand6.SetVolume(_curEQ._dtsEq[5]);
                    _equalizerClient._audioEqualizer._sliderBand7.SetVolume(_curEQ._dtsEq[6]);
                    _equalizerClient._audioEqualizer._sliderBand8.SetVolume(_curEQ._dtsEq[7]);
                    _equalizerClient._audioEqualizer._sliderBand9.SetVolume(_curEQ._dtsEq[8]);
                    _equalizerClient._audioEqualizer._sliderBand10.SetVolume(_curEQ._dtsEq[9]);
                }
            }
            // Reattaching the contexts makes the band controls show the values just written.
            SetSliderContext();
            // Back to idle, so later slider moves count as user edits again.
            comboPresetChanging = false;
        }

        private void ChangeEqPreset(bool isHeadphones)
        {
            try
            {
                // Runs on EQPresetChange with the headphone flag taken from the message.
                _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.IsHeadphones = isHeadphones;
                // Selecting by the localized label raises SelectionChanged when the item differs,
                // and that event loads the preset. ResetSliderValue then writes the gains for
                // whatever is selected.
                comboProfiles.SelectedItem = ConvertName(_listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem);
                ResetSliderValue();
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log(MethodInfo.Get(), Severity.Error, "Failed to set user defined preset", ex);
                // On failure the dropdown falls back to its first entry.
                comboProfiles.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Current index of the profiles combobox selection has changed.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event Arguement.</param>
        private void comboProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while comboPresetChanging is null (during load and while UserChangedSlider
            // selects Custom) and when nothing is selected.
            if (comboPresetChanging != null && comboProfiles.SelectedItem != null)
            {
                // Moving to another entry discards Custom from the dropdown, the selector and the
                // map. Custom is appended after the last preset, so removing it leaves the other
                // entries' indices unchanged.
                if (comboProfiles.Items.Contains(HpLocalizableStrings.NamedStrings.Custom))
                {
                    comboProfiles.Items.Remove(HpLocalizableStrings.NamedStrings.Custom);
                    _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.RemoveItem(HpLocalizableStrings.NamedStrings.Custom);
                    _listeningExperienceClient.GalmerexRenderClient._EQProfileMap.Remove(HpLocalizableStrings.NamedStrings.Custom);
                }
                    
                // True stops the SetVolume calls below from being taken as user edits.
                comboPresetChanging = true;

                if (comboProfiles.Items.Count > 0)
                {
                    // Pushes the chosen label to the selector before the gains are written.
                    _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem = comboProfiles.SelectedItem.ToString();

                    ClearSliderContext();
                    // The loop only confirms that the selected text is present, using a
                    // culture-sensitive string.Compare. The gains are still read by SelectedIndex.
                    int index = -1;
                    for (var i = 0; i < comboProfiles.Items.Count; i++)
                    {
                        if (string.Compare(comboProfiles.SelectedItem.ToString(), comboProfiles.Items[i].ToString()) == 0)
                        {
                            index = i;
                            break;
                        }
                    }

                    if(index != -1)
                    {
                        // Band n gets _dtsEq[n-1] of the preset at the selected position.
                        _equalizerClient._audioEqualizer._sliderBand1.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[0]);
                        _equalizerClient._audioEqualizer._sliderBand2.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[1]);
                        _equalizerClient._audioEqualizer._sliderBand3.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[2]);
                        _equalizerClient._audioEqualizer._sliderBand4.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[3]);
                        _equalizerClient._audioEqualizer._sliderBand5.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[4]);
                        if (ClientManager.Instance.Configuration.EnableISST10Bands)
                        {
                            _equalizerClient._audioEqualizer._sliderBand6.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[5]);
                            _equalizerClient._audioEqualizer._sliderBand7.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[6]);
                            _equalizerClient._audioEqualizer._sliderBand8.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[7]);
                            _equalizerClient._audioEqualizer._sliderBand9.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[8]);
                            _equalizerClient._audioEqualizer._sliderBand10.SetVolume(_srPresets._presetList[comboProfiles.SelectedIndex]._dtsEq[9]);
                        }
                    }
                    SetSliderContext();
                }

                // Returns to idle even when the list was empty.
                comboPresetChanging = false;
            }
        }

        /// <summary>
        /// Clear slider context.
        /// </summary>
        private void ClearSliderContext()
        {
            // Only bands one to five are detached, and they show nothing until SetSliderContext
            // runs.
            _EqBandGain1.DataContext = null;
            _EqBandGain2.DataContext = null;
            _EqBandGain3.DataContext = null;
            _EqBandGain4.DataContext = null;
            _EqBandGain5.DataContext = null;
        }

        /// <summary>
        /// Set slider context.
        /// </summary>
        private void SetSliderContext()
        {
            // Attaching the binding objects makes the five controls read their current values.
            // Each clear above is followed by this call.
            _EqBandGain1.DataContext = _equalizerClient._sliderBindings._band1Binding;
            _EqBandGain2.DataContext = _equalizerClient._sliderBindings._band2Binding;
            _EqBandGain3.DataContext = _equalizerClient._sliderBindings._band3Binding;
            _EqBandGain4.DataContext = _equalizerClient._sliderBindings._band4Binding;
            _EqBandGain5.DataContext = _equalizerClient._sliderBindings._band5Binding;
        }

        private void btnDefaultProfile_Click(object sender, RoutedEventArgs e)
        {
            // Takes the same path the client uses through RestoreEqDefaults.
            ResetDefaults();
        }

        private void _saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Owning the dialog by this control's window keeps the dialog in front of that
                // window.
                SaveDtsEqProfile presetDialog = new SaveDtsEqProfile();
                presetDialog.Owner = Window.GetWindow(this);
                // The selector receives the dialog and its SetProfileSettings callback before the
                // save call below.
                _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.PresetDialog = presetDialog;
                _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.PresetCallback = presetDialog.SetProfileSettings;

                bool? dialogResult = _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.OnEQSaveSettings();
                // A null result means the dialog was cancelled; true added a preset, and false
                // replaced the one of that name, which is read again.
                if (dialogResult.HasValue)
                {
                    if (dialogResult.Value == true)
                        _srPresets.AddUserItem();
                    else
                        _srPresets.UpdateEQ(_listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.CurrentEQProfileID());
                    // Rebuilding reselects the entry whose id matches the selector's current
                    // profile.
                    UpdateEqProfilesDropdown();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the dropdown is left as it was.
                SmartAudioLog.Log(MethodInfo.Get(), Severity.Error, ex);
            }
        }

        /// <summary>
        /// Reset the profile dropdown to default setting.
        /// </summary>
        public void ResetDefaults()
        {
            try
            {
                // Does nothing before Connect has set the client or while the list is empty.
                if (_listeningExperienceClient != null)
                {
                    if (comboProfiles.Items.Count > 0)
                    {
                        // Items are strings, so selecting by the first item's text picks that
                        // item. Outside the load phase, the change raises SelectionChanged, which
                        // loads that preset's gains.
                        comboProfiles.SelectedItem = comboProfiles.Items[0].ToString();
                        _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.SelectedItem = comboProfiles.Items[0].ToString();
                        // Raising the change by hand makes bindings on the selector's SelectedItem
                        // refresh.
                        _listeningExperienceClient.GalmerexRenderClient._GalmerexRenderEQProfileSelector.FirePropertyChanged("SelectedItem");
                        // Reattaches the band controls so they show the current binding values.
                        SetSliderContext();
                    }
                }
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log(MethodInfo.Get(), Severity.Error, ex);
            }
        }

    }
}
