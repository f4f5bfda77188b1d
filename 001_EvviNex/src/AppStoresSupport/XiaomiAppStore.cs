/*
 * Stores app-store credentials as a ScriptableObject asset and turns them into a
 * UnityEngine.Store.AppInfo. getAppInfo pairs the Unity client ID and key with the Xiaomi app ID
 * and key, and passes the Xiaomi test flag as debug.
 */
using System;
using UnityEngine;

namespace AppStoresSupport
{
    [Serializable]
    public class AppStoreSetting
    {
        public bool IsTestMode;
        public string AppID = "";
        public string AppKey = "";
    }

    [Serializable]
    public class AppStoreSettings : ScriptableObject
    {
        public UnityEngine.Store.AppInfo getAppInfo()
        {
            return new UnityEngine.Store.AppInfo() { 
                clientId = this.UnityClientID, clientKey = this.UnityClientKey, 
                appId = this.XiaomiAppStoreSetting.AppID, appKey = this.XiaomiAppStoreSetting.AppKey, debug = this.XiaomiAppStoreSetting.IsTestMode, 
            };
        }
        public string UnityClientID = "";
        public string UnityClientKey = "";
        /// <summary>
        /// getAppInfo does not pass this value into AppInfo.
        /// </summary>
        public string UnityClientRSAPublicKey = "";

        public AppStoreSetting XiaomiAppStoreSetting = new AppStoreSetting();

    }
}
