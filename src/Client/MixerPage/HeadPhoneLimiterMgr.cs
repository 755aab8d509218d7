using System.Collections.Generic;
using SmartAudio.Core.Shared;
using System.Windows;
using SmartAudio.Core;

namespace SmartAudio.AlreTra.Client.MixerPage
{
    /// <summary>
    /// This is a singleton class for managing and checking the current HP limit.
    /// If the current setting is above the limit threshold and another limit check is about to occur
    /// it pops up a message and allow the user to allow or disallow the setting of volume above this threshold.
    /// The singleton is global and thus the check applies globally to all devices tabs etc.
    /// </summary>
    class HeadPhoneLimiterMgr
    {
        /// <summary>Singleton - all screens use the same limiter manager</summary>
        internal static HeadPhoneLimiterMgr Singleton
        {
            get
            {
                // Double-checked locking; _Instance is volatile so other threads see a fully built
                // instance.
                if (_Instance == null)
                {
                    lock (_InstanceLock)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new HeadPhoneLimiterMgr();
                        }
                    }
                }
                return _Instance;
            }
        }

        /// <summary>Unique constructor - already protected construction with singleton functionality</summary>
        public HeadPhoneLimiterMgr()
        {
        }

        /// <summary>Checks whether the headphone may be set to the specified volume, asking the user when the limit is crossed</summary>
        /// <param name="nVolume">The hp volume we want to set</param>
        /// <returns>true - OK setting the hp to the specified volume, false - user cancelled.</returns>
        public bool HeadPhoneLimitCheck(double nVolume)
        {
            bool bResult = true;

            // Re-entrant calls while the dialog is open return true without checking the limit.
            if (!_bIsShowMessage)
            {
                uint  nThreshold = SmartAudio.Core.GlobalDefinitions.HeadphoneLimitThreshold;

                // Asks only when volume crosses the threshold upward; moves within the zone above
                // it do not ask again. Example: threshold 60, previous 55, request 70 asks; a
                // later request of 75 passes because the previous check volume is now 70.
                if ((nVolume > nThreshold) && (_PreviousCheckVolume <= nThreshold))
                {
                    // Once allowed, crossings pass without asking until volume returns to or below
                    // the threshold.
                    if (_bAllowed == false)
                    {
                        _bIsShowMessage = true;
                        MetroMessageBox msg = new
                            MetroMessageBox(Localization.Properties.Resources.SA_HEADPHONE_LIMITER_BOX_TEXT1
                            , Localization.Properties.Resources.SA_HEADPHONE_LIMITER_BOX_TEXT2
                            , Localization.Properties.Resources.SA_ALLOW
                            , Localization.Properties.Resources.SA_DONT_ALLOW);
                        bool? br = msg.ShowDialog();
                        if (br == true)
                        {
                            _bAllowed = true;
                            _PreviousCheckVolume = nVolume;
                        }
                        else
                        {
                            bResult = false;
                            // After a refusal the previous volume is pinned at the threshold, so
                            // the next request above it asks again.
                            _PreviousCheckVolume = nThreshold;
                        }

                        _bIsShowMessage = false;
                    }
                }
                else
                {
                    // Any request that is not an upward crossing clears the permission.
                    _bAllowed = false;
                    _PreviousCheckVolume = nVolume;
                }
            }
            return bResult;
        }

        public uint HeadPhoneLimitThreshold { get { return SmartAudio.Core.GlobalDefinitions.HeadphoneLimitThreshold; } }

        /// <summary>The singleton instance</summary>
        private static volatile HeadPhoneLimiterMgr _Instance = null;
        /// <summary>For locking the singleton instantiator inside the singleton property</summary>
        private static object _InstanceLock = new object();
        /// <summary>Remember if user allowed a temporary limit breach</summary>
        private bool _bAllowed;
        /// <summary>Remember if limit message is currently on the screen (prevents too much traffic call to screen)</summary>
        private bool _bIsShowMessage;
        /// <summary>Remember the previous check in order to know if we reached the "dangerous zone" and not constantly check within it</summary>
        private double _PreviousCheckVolume;
    }

}
