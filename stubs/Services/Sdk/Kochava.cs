// Stand-in for the Kochava attribution SDK: the configuration and start/stop calls are recorded; no attribution ever arrives.
namespace Kochava
{
    public enum DebugLogLevel { none, error, warn, info, debug, trace }
    public delegate void AttributionCallbackDelegate(string attribution);
    public delegate void ConsentStatusChangeDelegate();

    public static class Tracker
    {
        public static bool IsInitialized { get; private set; }
        public static AttributionCallbackDelegate AttributionHandler { get; private set; }
        public static ConsentStatusChangeDelegate ConsentStatusChangeHandler { get; private set; }

        public static class Config
        {
            public static DebugLogLevel LogLevel { get; private set; }
            public static string AppGuid { get; private set; }
            public static string PartnerName { get; private set; }
            public static bool RetrieveAttribution { get; private set; }
            public static bool AppLimitAdTracking { get; private set; }
            public static bool IntelligentConsentManagement { get; private set; }

            public static void SetLogLevel(DebugLogLevel level) => LogLevel = level;
            public static void SetAppGuid(string appGuid) => AppGuid = appGuid;
            public static void SetPartnerName(string partnerName) => PartnerName = partnerName;
            public static void SetRetrieveAttribution(bool retrieve) => RetrieveAttribution = retrieve;
            public static void SetAppLimitAdTracking(bool limit) => AppLimitAdTracking = limit;
            public static void SetIntelligentConsentManagement(bool enabled) => IntelligentConsentManagement = enabled;
        }

        public static void Initialize() => IsInitialized = true;
        public static void DeInitialize() => IsInitialized = false;
        public static void SetAttributionHandler(AttributionCallbackDelegate handler) => AttributionHandler = handler;
        /// <summary>
        /// The handler is kept but never called here; no consent change is ever reported.
        /// </summary>
        public static void SetConsentStatusChangeHandler(ConsentStatusChangeDelegate handler) => ConsentStatusChangeHandler = handler;
    }
}
