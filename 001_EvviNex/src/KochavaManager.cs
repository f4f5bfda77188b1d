/*
 * Sets up the Kochava tracker from inspector-set values and later tears it down. Startup picks a
 * region entry from appGuids by checking the app identifier, then picks that entry's GUID for the
 * current platform, falling back to appGUID_UnityEditor when none is found or it is empty. It
 * applies every config value, initializes the tracker, and then wires the optional attribution and
 * consent callbacks to the serialized UnityEvents. UE_Cleanup waits ten seconds, then
 * deinitializes the tracker and destroys this GameObject.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One region's app GUIDs, one per platform; Name is the label each element shows in the inspector
/// list.
/// </summary>
[Serializable]
public class KochavaAppGUID
{
    public AppStoreRegion Region;
    public string Name = "";
    public string appGUID_Android = "";
    public string appGUID_iOS = "";
    public bool isPrimaryAppGUID;
}

public class KochavaManager : SingleMonoBehaviour<KochavaManager>
{
    public string appGUID_UnityEditor = "";
    [ListDrawerSettings(ListElementLabelName = "Name", ShowPaging = true, HideRemoveButton = false, HideAddButton = false, NumberOfItemsPerPage = 32, DraggableItems = true)]
    public List<KochavaAppGUID> appGuids = new List<KochavaAppGUID>();
    public bool isTest;

    public bool appAdLimitTracking;
    public Kochava.DebugLogLevel logLevel;
    public string kochavaPartnerName = "";
    public bool requestAttributionCallback;
    public AttributionChangeEvent attributionChangeEvent;
    public bool intelligentConsentManagement;
    public ConsentStatusChangeEvent consentStatusChangeEvent;

    [Serializable]
    public class ConsentStatusChangeEvent : UnityEvent
    {
    }

    [Serializable]
    public class AttributionChangeEvent : UnityEvent<string>
    {
    }

    public void Startup()
    {
        // An identifier containing either substring uses the NA entry, and any other identifier
        // uses PH; for example "com.bellaren.playquirkNA.beta" matches NA.
        var isNtListing = Application.identifier.Contains("com.bellaren.playquirkNA") || Application.identifier.Contains("ios");
        KochavaAppGUID selectedAppGuid = null;

        isTest = false;
        
        if (isNtListing)
        {
            selectedAppGuid = appGuids.Where(g => g.Region == AppStoreRegion.NA).FirstElement(null);
        }
        else
        {
            selectedAppGuid = appGuids.Where(g => g.Region == AppStoreRegion.PH).FirstElement(null);
        }

        // The editor GUID is kept as the fallback whenever the selected entry's GUID for this
        // platform is empty.
        var appGUID = appGUID_UnityEditor;
        // Only the iPhone player reads appGUID_iOS, and every other platform, the editor included,
        // reads appGUID_Android; a null selection yields an empty string, so the editor GUID
        // stays.
        var platformGUID = selectedAppGuid == null ? "" : Application.platform == RuntimePlatform.IPhonePlayer ? selectedAppGuid.appGUID_iOS : selectedAppGuid.appGUID_Android;

        if (!string.IsNullOrEmpty(platformGUID))
        {
            appGUID = platformGUID;
        }

        // All configuration is set before Initialize is called.
        Kochava.Tracker.Config.SetLogLevel(logLevel);
        Kochava.Tracker.Config.SetAppGuid(appGUID);
        Kochava.Tracker.Config.SetRetrieveAttribution(requestAttributionCallback);
        Kochava.Tracker.Config.SetAppLimitAdTracking(appAdLimitTracking);
        Kochava.Tracker.Config.SetIntelligentConsentManagement(intelligentConsentManagement);
        Kochava.Tracker.Config.SetPartnerName(kochavaPartnerName);
        Kochava.Tracker.Initialize();

        // The handler is registered only when the callback flag is on and an event is assigned, so
        // attribution results are dropped otherwise.
        if (requestAttributionCallback && attributionChangeEvent != null)
        {
            Kochava.Tracker.SetAttributionHandler(new Kochava.AttributionCallbackDelegate(attribution =>
            {
                // Fires when Install Attribution is returned. This can be used to do some parsing of attributes to make decisions in your app.
                attributionChangeEvent.Invoke(attribution);
            }));
        }

        // Same rule for consent changes: both the flag and an assigned event are needed.
        if (intelligentConsentManagement && consentStatusChangeEvent != null)
        {
            Kochava.Tracker.SetConsentStatusChangeHandler(new Kochava.ConsentStatusChangeDelegate(() =>
            {
                // Fires when a consent status change is triggered, such as consent being granted or denied.
                consentStatusChangeEvent.Invoke();
            }));
        }
    }

    public void UE_Cleanup()
    {
        // Returns at once; the teardown runs later in the started routine.
        TRoutine.Start(CleanupKochavaRoutine(), true);
    }

    private IEnumerator CleanupKochavaRoutine()
    {
        // Deinitialize and Destroy happen only after this ten-second wait.
        yield return TRoutine.WaitSeconds(10f);
        Kochava.Tracker.DeInitialize();
        Destroy(gameObject);
    }
}
