/*
 * Offers a fixed list of two languages, each mapping a display name to a locale code, and keeps
 * the choice in the client settings' SelectedLocale. Reading SelectedItem maps the stored locale
 * back to its name and falls back to the last known name. Writing SelectedItem stores the matching
 * locale.
 */
using System;
using System.Linq;
using SmartAudio.Core;
using SmartAudio.Core.Client;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;
using SmartAudio.AlreTra.Client.SharedUIControls;
using SmartAudio.Localization.Properties;


namespace SmartAudio.AlreTra
{
    public class LanguageSelection : ItemSelector<string, string>
    {
        private HPFeatureEnumerator _hpFeatureClient;
        /// <summary>
        /// Cached display name, returned when the stored locale is blank or unknown.
        /// </summary>
        private string _selectedValue = Resources.SA_ENGLISH;

        public LanguageSelection(HPFeatureEnumerator hpFeatureClient)
            : base("LanguageSelection")
        {
            try
            {
                _hpFeatureClient = hpFeatureClient;
                // The key is the localized display name and the value is the locale code stored in
                // settings.
                AddItem(Resources.SA_ENGLISH, "en-US");
                AddItem(Resources.SA_CHINESEPRC, "zh-Hans");
            }
            catch (Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.AlreTra.LanguageSelection()", Severity.Error, ex);
            }
        }

        public void SetCurrentValue(string value)
        {
            _selectedValue = value;
        }

        public override string SelectedItem
        {
            get
            {
                string locale = SelectedLocale;
                string key = "";
                // For example, a stored "zh-Hans" yields the Chinese name and caches it; an
                // unmatched locale keeps the previous cached name.
                if(locale.Trim().Length > 0)
                    if ((key =LookupKeyFromValue(locale)).Trim().Length > 0)
                    {
                        _selectedValue = key;
                    }
                return _selectedValue;
            }
            set
            {
                _selectedValue = value; 
                _hpFeatureClient.ClientManager.Settings.SelectedLocale = LookupValueFromKey(value);
                SelectedLocale = _hpFeatureClient.ClientManager.Settings.SelectedLocale;
                FirePropertyChanged("SelectedValue");
            }
        }

        public string SelectedLocale
        {
            get { return _hpFeatureClient.ClientManager.Settings.SelectedLocale; }
            set { _hpFeatureClient.ClientManager.Settings.SelectedLocale = value; }
        }

        public int SelectedIndex
        {
            get { return IndexOfItem(SelectedItem); }
            // Out-of-range indexes are ignored.
            set { if (value >= 0 && value < ItemsCollection.Count) SelectedItem = ItemsCollection[value]; }
        }
    }
}
