/*
 * Wraps the IronSource rewarded-video SDK and also runs a timed rental of a gadget or roleplay
 * outfit. Init registers SDK callbacks and a global server-message handler once. ShowAdAsync waits
 * for initialization and ad availability, then ShowAd prepares Photon for a long pause, sends the
 * player id and ad kind as server parameters, and shows the video at a placement. Completion
 * subscribers fire from the SDK reward event, from the server's ad-reward message, or at once in
 * the editor; closing, failure or a server reward clears them. The rental half swaps in a rented
 * item, ticks a countdown string once a second, and restores the cached item whenever the rental
 * routine stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using EvviNex.TRoutines;
using System;
using Daldatec;

public class AdManager : SingleMonoBehaviour<AdManager>
{
    /// <summary>
    /// Invoked by the global server handler when a PlayerAdReward message arrives, then cleared
    /// together with onAdComplete.
    /// </summary>
    private Action onAdCompleteViaContext;
    /// <summary>
    /// Subscribers added through SubscribeOnAdComplete, fired by the SDK reward event or, in the
    /// editor, at once.
    /// </summary>
    private Action onAdComplete;
    /// <summary>
    /// Fired when the ad closes; ClearOnAdSubscriptions does not null this one, so its subscribers
    /// outlive each ad.
    /// </summary>
    private Action onAdClosed;

    /// <summary>
    /// iOS app keys, one each for QA, PH and NA; the properties below choose between these and the
    /// Android set.
    /// </summary>
    private const string ironSourceIOSQAKey = "YOUR_IRONSOURCE_IOS_QA_APP_KEY";
    private const string ironSourceIOSPHKey = "YOUR_IRONSOURCE_IOS_APP_KEY";
    private const string ironSourceIOSNAKey = "YOUR_IRONSOURCE_IOS_APP_KEY";

    private const string ironSourceAndroidQAKey = "YOUR_IRONSOURCE_ANDROID_QA_APP_KEY";
    private const string ironSourceAndroidPHKey = "YOUR_IRONSOURCE_ANDROID_PH_APP_KEY"; 
    private const string ironSourceAndroidNAKey = "YOUR_IRONSOURCE_ANDROID_NA_APP_KEY";

    /// <summary>
    /// Fixed true here, so every app-key property below resolves to its Android constant.
    /// </summary>
    private bool isAndroid = true;

    /// <summary>
    /// Filled in Init with the advertiser id and passed to the SDK as the user id.
    /// </summary>
    private string adId = "";

    public enum AdKind { match, daily, quest };

    /// <summary>
    /// The dynamic and static values match the strings of DynamicPlacement and StaticPlacement, and
    /// default_ad_spot shows the video with no placement name.
    /// </summary>
    public enum AdType
    {
        dynamic_ad_spot,
        static_ad_spot,

        default_ad_spot,
    };

    /// <summary>
    /// OutfitRental has the same value as RoleplayRental, so code that switches on RoleplayRental
    /// also handles it; None marks that no rental is running.
    /// </summary>
    public enum AdRewardType
    {
        RoleplayRental,
        GadgetRental,
        CreditBonus,
        None,
        OutfitUnlock,
        OutfitRental = RoleplayRental,
    };

    public static string DynamicPlacement { get => "dynamic_ad_spot"; }
    public static string StaticPlacement { get => "static_ad_spot"; }

    /// <summary>
    /// Kind of the ad being shown, recorded in the editor path and in ShowAd once a video is
    /// available.
    /// </summary>
    private AdKind pendingAd = AdKind.quest;

    /// <summary>
    /// Mirrors the SDK availability-changed event through OnStatusChanged; ShowAdAsync waits for it
    /// to be true.
    /// </summary>
    private bool adIsReady;
    /// <summary>
    /// Set on the first Init call, even when ads are disallowed, so Init runs its body at most
    /// once.
    /// </summary>
    internal bool hasInitBeenCalled;
    public bool IsInitialized;

    string instanceId = "0";

    string ironSourceQAappKey => isAndroid ? ironSourceAndroidQAKey : ironSourceIOSQAKey;

    string ironSourcePHappKey => isAndroid ? ironSourceAndroidPHKey : ironSourceIOSPHKey;

    string ironSourceNAappKey => isAndroid ? ironSourceAndroidNAKey : ironSourceIOSNAKey;

    /// <summary>
    /// False on low-memory devices; Init then logs an analytics event and skips SDK setup.
    /// </summary>
    public static bool adsAllowed => !QualityManager.isLowMem;

    /// <summary>
    /// The three entry points all run ShowAdAsync as a routine and differ only in the placement
    /// passed.
    /// </summary>
    public void ShowRewardedAd(AdKind kind)
    {
        TRoutine.Start(ShowAdAsync(AdType.default_ad_spot, kind));
    }

    public void ShowDynamicRewardedAd(AdKind kind)
    {
        // Asks the SDK to check its integration before the dynamic spot is shown.
        IronSource.Agent.validateIntegration();

        TRoutine.Start(ShowAdAsync(AdType.dynamic_ad_spot, kind));

        // Logged when the show is requested, before the ad plays or completes.
        UGen.GALogEvent("AdsWatched");
    }

    public void ShowStaticRewardedAd(AdKind kind)
    {
        TRoutine.Start(ShowAdAsync(AdType.static_ad_spot, kind));
    }

    /// <summary>
    /// In the editor no SDK runs, so completion subscribers fire at once and are cleared. Elsewhere
    /// the routine polls until initialized and an ad is available; Init leaves IsInitialized false
    /// when ads are disallowed, so in that case the wait keeps polling.
    /// </summary>
    private IEnumerator ShowAdAsync(AdType type, AdKind kind)
    {
        Init();

        if (Application.isEditor)
        {
            pendingAd = kind;

            OnRewardedAdCompletedEditor();

            ClearOnAdSubscriptions();

            yield break;
        }

        yield return TRoutine.WaitCondition(() => IsInitialized && adIsReady);

        ShowAd(type, kind);
    }

    /// <summary>
    /// The video is shown only inside the callback of PreparePhotonForExtendedPause, so the network
    /// session is ready for the app losing focus; OnRewardedAdClosed or OnAdFailure later reset the
    /// Photon timeout.
    /// </summary>
    private void ShowAd(AdType type, AdKind kind)
    {
        if (!IronSource.Agent.isRewardedVideoAvailable())
        {
            // Drops pending completion subscriptions so a later ad does not fire them.
            OnAdFailure();
            return;
        }

        pendingAd = kind;

        // Frees memory before the full-screen video loads.
        MemoryManager.UnloadResourcesAndCollectGarbage();

        StartCoroutine(NetworkManager.PreparePhotonForExtendedPause(() =>
        {
            // Params are set just before showing and cleared on close or on the server reward, so
            // they apply to this ad only.
            IronSource.Agent.setRewardedVideoServerParams(GenerateCustomParams(kind));

            if (type == AdType.dynamic_ad_spot)
            {
                IronSource.Agent.showRewardedVideo(DynamicPlacement);
            }
            else if (type == AdType.static_ad_spot)
            {
                IronSource.Agent.showRewardedVideo(StaticPlacement);
            }
            else
            {
                IronSource.Agent.showRewardedVideo();
            }
        }));
    }

    /// <summary>
    /// Uses +=, so several subscribers can wait on the same ad; ClearOnAdSubscriptions drops them
    /// all.
    /// </summary>
    public void SubscribeOnAdComplete(Action _onComplete)
    {
        onAdComplete += _onComplete;
    }

    public void ClearOnAdSubscriptions()
    {
        onAdCompleteViaContext = null;
        onAdComplete = null;
    }

    /// <summary>
    /// Registered once from Init. The handler sees every server message and acts only on
    /// PlayerAdReward: it clears the SDK params, fires the context subscribers, clears all
    /// completion subscriptions and refreshes the marketplace after the claim.
    /// </summary>
    void RegisterOnAdComplete()
    {
        u.ContextServer.RegisterGlobalMessageHandler((Daldatec.ServerResponse response) =>
        {
            if(response.BodyType == Response.PlayerAdReward)
            {
                PlayerAd adData = response.Body<PlayerAd>().Value;

                IronSource.Agent.clearRewardedVideoServerParams();

                onAdCompleteViaContext?.Invoke();

                ClearOnAdSubscriptions();

                SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
            }
        });
    }

    /// <summary>
    /// Example: kind match with ugid 42 gives {"ugid": "42", "kind": "match"}; the kind string is
    /// the enum member name.
    /// </summary>
    private Dictionary<string, string> GenerateCustomParams(AdKind kind)
    {
        var kindAsString = kind.ToString();
        var ugidAsString = $"{LoginManager.ugid}";

        return new Dictionary<string, string>(){
            {"ugid", ugidAsString},
            {"kind", kindAsString }
            };
    }

    /// <summary>
    /// Runs on SDK close whether or not the reward fired, undoing the Photon pause preparation and
    /// the server params.
    /// </summary>
    void OnRewardedAdClosed()
    {
        IronSource.Agent.clearRewardedVideoServerParams();

        NetworkManager.ResetPhotonTimeout();

        onAdClosed?.Invoke();

        ClearOnAdSubscriptions();
    }

    /// <summary>
    /// Fires onAdComplete without clearing it; clearing waits for the close event or the server
    /// reward.
    /// </summary>
    void OnRewardedAdCompleted(IronSourcePlacement placement)
    {
        onAdComplete?.Invoke();
    }

    void OnRewardedAdCompletedEditor()
    {
        onAdComplete?.Invoke();
    }

    void OnStatusChanged(bool isReady)
    {
        adIsReady = isReady;
    }

    /// <summary>
    /// Called from ShowAd when no video is available; does nothing before initialization.
    /// </summary>
    void OnAdFailure()
    {
        if (!IsInitialized) return;

        NetworkManager.ResetPhotonTimeout();

        ClearOnAdSubscriptions();
    }

    /// <summary>
    /// Forwards Unity pause notifications to the SDK, but only once it has been initialized.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (!IsInitialized) return;

        IronSource.Agent.onApplicationPause(pause);
    }

    /// <summary>
    /// Matches Init, which subscribes these handlers only when it reaches its end, so removal is
    /// skipped otherwise.
    /// </summary>
    private void OnDisable()
    {
        if (!IsInitialized) return;

        IronSourceEvents.onRewardedVideoAdClosedEvent -= OnRewardedAdClosed;
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnRewardedAdCompleted;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= OnStatusChanged;
    }

    /// <summary>
    /// One-shot: hasInitBeenCalled is set before the ads check, so a device that was low-memory at
    /// the first call never initializes later. The NA key is used when the application identifier
    /// contains the checked substring, the PH key otherwise. The server handler and the three SDK
    /// events are attached only on this full path, and IsInitialized is set last.
    /// </summary>
    internal void Init()
    {
        if (hasInitBeenCalled) return;

        hasInitBeenCalled = true;

        if (!adsAllowed)
        {
            UGen.GALogEvent("IronSrcDisabled");

            return;
        }

        if (IsInitialized) return;

        adId = IronSource.Agent.getAdvertiserId();
        IronSource.Agent.setUserId(adId);

        if (Application.identifier.Contains("com.bellaren.playquirkNA"))
        {
            IronSource.Agent.init(ironSourceNAappKey, IronSourceAdUnits.REWARDED_VIDEO);
        }
        else
        {
            IronSource.Agent.init(ironSourcePHappKey, IronSourceAdUnits.REWARDED_VIDEO);
        }

        RegisterOnAdComplete();

        IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedAdClosed;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedAdCompleted;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnStatusChanged;

        IsInitialized = true;
    }

#region RentalTimer
    /// <summary>
    /// 10 × 60 = 600 seconds, ten minutes per rental.
    /// </summary>
    private float rentalDuration = 10.0f * 60.0f;
    /// <summary>
    /// -1 until a rental starts, then a Time.realtimeSinceStartup value, so changing Time.timeScale
    /// does not stretch the rental.
    /// </summary>
    private float rentalEndTime = -1.0f;

    private AdRewardType currentRental = AdRewardType.None;

    /// <summary>
    /// TRoutine.Null means no rental; RentalActive checks whether this routine exists.
    /// </summary>
    private TRoutine rentalRoutine = TRoutine.Null;

    /// <summary>
    /// Realtime moment at which the next countdown tick is due.
    /// </summary>
    private float countTimer = -1.0f;
    private float timerInterval = 1.0f;

    /// <summary>
    /// Single subscriber for tick strings in mm:ss form, cleared when a rental ends.
    /// </summary>
    private Action<string> onRentalTimerTick = null;

    internal bool RentalActive
    {
        get { return rentalRoutine.Exists(); }
    }

    internal AdRewardType CurrentRentalType
    {
        get { return currentRental; }
    }

    /// <summary>
    /// When a rental is already running the player must confirm in a dialog, and the new rental
    /// starts only from its Yes callback, which stops the old one inside StartRentalTimer. The
    /// prompt says Gadget for GadgetRental and Roleplay Set for every other type.
    /// </summary>
    internal void TryStartRentalTimer(AdRewardType adRewardType, EndOfMatchReward.Data _data)
    {
        if (RentalActive)
        {
            string promptType = adRewardType == AdRewardType.GadgetRental ? "Gadget" : "Roleplay Set";
            SingleModalContent<DialogBox>.instance.Open("You are currently renting something - Cancel and rent this " + promptType + "?", () =>
            {
                StartRentalTimer(adRewardType, _data);
            }, "Yes");
        }
        else
        {
            StartRentalTimer(adRewardType, _data);
        }
    }

    /// <summary>
    /// GadgetRental rents the gadget from _data; any other type, CreditBonus and None included,
    /// goes to the outfit branch. OnStop ties OnRentalComplete to the new routine, so the cached
    /// item is restored both on natural expiry and on StopRentalTimer.
    /// </summary>
    private void StartRentalTimer(AdRewardType adRewardType, EndOfMatchReward.Data _data)
    {
        Debug.LogError($"AdManager::StartRentalTimer");
        // Stopping the old routine fires OnRentalComplete, which restores cached items and resets
        // currentRental to None, so it runs before the new rental is applied.
        if (rentalRoutine.Exists())
        {
            Debug.LogError($"AdManager::StartRentalTimer, rentalRoutine exists so STOP");
            rentalRoutine.Stop();
        }

        currentRental = adRewardType;
        rentalEndTime = Time.realtimeSinceStartup + rentalDuration;

        if (adRewardType == AdRewardType.GadgetRental)
        {
            InventoryManager.RentGadget(_data.rentalGadget);
            UGen.GALogEvent("GadgetPreviewStarted");
        }
        else
        {
            SingleMonoBehaviourAuto<SalonController>.instance.RentOutfit(_data.rentalOutfit);
            UGen.GALogEvent("RolePlaylPreviewStarted");
        }

        rentalRoutine = TRoutine.Start(DoRentalTimer()).OnStop(OnRentalComplete);
    }

    /// <summary>
    /// Stopping fires OnRentalComplete through the OnStop hook, which restores the cached item and
    /// resets the rental state.
    /// </summary>
    internal void StopRentalTimer()
    {
        Debug.LogError($"AdManager::StopRentalTimer");

        rentalRoutine.Stop();
    }

    /// <summary>
    /// Checks the time every frame but emits at most one tick per timerInterval. The string sent is
    /// the value computed at the previous tick, so with 600 s the tick after 1 s sends 10:00 and
    /// the one after 2 s sends 09:59. When the end time passes it calls StopRentalTimer, which ends
    /// this routine and runs OnRentalComplete.
    /// </summary>
    private IEnumerator DoRentalTimer()
    {
        countTimer = Time.realtimeSinceStartup + timerInterval;
        TimeSpan timeLeft = TimeSpan.FromSeconds(rentalEndTime - Time.realtimeSinceStartup);

        // Loop until the end time passes
        while (Time.realtimeSinceStartup < rentalEndTime)
        {
            if(Time.realtimeSinceStartup > countTimer)
            {
                string timeLeftString = timeLeft.ToString(@"mm\:ss");

                Debug.LogError($"Time Left: "+ timeLeftString);
                onRentalTimerTick?.Invoke(timeLeftString);
                timeLeft = TimeSpan.FromSeconds(rentalEndTime - Time.realtimeSinceStartup);
                countTimer = Time.realtimeSinceStartup + timerInterval;
            }

            yield return null;
        }

        Debug.LogError($"AdManager::DoRentalTimer -- PreStop");
        StopRentalTimer();

        yield break;
    }

    /// <summary>
    /// Restores whichever item the current rental replaced; any other type only logs. It then drops
    /// the tick subscriber and marks no rental, which StartRentalTimer relies on when it stops an
    /// old rental before setting the new type.
    /// </summary>
    internal void OnRentalComplete()
    {
        Debug.LogError("AdManager::OnRentalComplete -- "+ currentRental);

        switch (currentRental)
        {
            case AdRewardType.RoleplayRental:
                SingleMonoBehaviourAuto<SalonController>.instance.RestoreCachedOutfit();
                break;
            case AdRewardType.GadgetRental:
                InventoryManager.RestoreCachedGadget();
                break;
            default:
                Debug.LogError("AdManager::OnRentalComplete -- Not Gadget or Roleplay set rental! (type: "+ currentRental+")");
                break;
        }

        onRentalTimerTick = null;

        rentalRoutine = TRoutine.Null;
        currentRental = AdRewardType.None;
    }

    // Call this to get a notification event every second while a rewarded gadget or roleplay set is being previewed
    internal void SubscribeAdTimerUpdate(Action<string> onTick)
    {
        // The previous subscriber, if any, receives the full-duration string (10:00 with the
        // default 600 s) before being replaced; the new one hears nothing until the next tick.
        TimeSpan timeLeft = TimeSpan.FromSeconds(rentalDuration);
        Debug.LogError("==== ==== ==== ==== AdManager::Sub -- " + timeLeft.ToString(@"mm\:ss"));
        onRentalTimerTick?.Invoke(timeLeft.ToString(@"mm\:ss"));

        onRentalTimerTick = onTick;
    }
#endregion
}
