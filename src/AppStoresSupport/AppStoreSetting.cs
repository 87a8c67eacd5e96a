using System;

namespace AppStoresSupport
{
    /// <summary>
    ///   <para>AppStoreSettings assign Application Keys before a build</para>
    /// </summary>
    [Serializable]
    public class AppStoreSetting
    {
        /// <summary>
        /// Serializable so these fields are stored with whatever object holds the setting.
        /// </summary>
        public bool IsTestMode = false;
        public string AppID = string.Empty;
        public string AppKey = string.Empty;       
    }
}
