/*
 * Builds the ordered preset list: built-in ids from 0 and, once DtsEqualizerClient's shared _hive
 * is CurrentUser, user ids from 100. Each run stops at the first id IsPresetValid rejects.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace SmartAudio.AlreTra.Client.ListeningExperience
{
    public class DtsPresetListClient
    {
        public List<DtsEqualizerClient> _presetList = new List<DtsEqualizerClient>();
        /// <summary>
        /// Next user id. AddUserItem uses it and then increments it, so new entries keep their ids
        /// in list order.
        /// </summary>
        private int _userPresetId = 100;

        public DtsPresetListClient()
        {
            _presetList.Clear();
            int counter = 0;
            while (DtsEqualizerClient.IsPresetValid(counter))
                _presetList.Add(new DtsEqualizerClient(counter++));

            DtsEqualizerClient._hive = RegistryHive.CurrentUser;
            while (DtsEqualizerClient.IsPresetValid(_userPresetId))
                _presetList.Add(new DtsEqualizerClient(_userPresetId++));
        }
        public void AddUserItem()
        {
            DtsEqualizerClient._hive = RegistryHive.CurrentUser;
            _presetList.Add(new DtsEqualizerClient(_userPresetId++));
        }

        /// <summary>
        /// Only the first preset with a matching ProfileId is updated; an unknown id changes
        /// nothing.
        /// </summary>
        public void UpdateEQ(int id)
        {
            foreach (DtsEqualizerClient preset in _presetList)
            {
                if (preset.ProfileId == id)
                {
                    preset.UpdateEQ();
                    break;
                }
            }
        }
    }
}
