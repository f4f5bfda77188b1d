// Stand-in for the ironSource ads SDK: no rewarded video is ever available unless a test's own call makes one ready.
using System;
using System.Collections.Generic;
using ServicesSdk;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo", INTERSTITIAL = "interstitial", OFFERWALL = "offerwall", BANNER = "banner";
}

public class IronSourcePlacement
{
    readonly string rewardName, placementName;
    readonly int rewardAmount;
    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount) { this.placementName = placementName; this.rewardName = rewardName; this.rewardAmount = rewardAmount; }
    public string getPlacementName() => placementName;
    public string getRewardName() => rewardName;
    public int getRewardAmount() => rewardAmount;
    public override string ToString() => $"{placementName} : {rewardName} : {rewardAmount}";
}

public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    internal static void Closed() => onRewardedVideoAdClosedEvent?.Invoke();
    internal static void Rewarded(IronSourcePlacement p) => onRewardedVideoAdRewardedEvent?.Invoke(p);
    internal static void Availability(bool a) => onRewardedVideoAvailabilityChangedEvent?.Invoke(a);
}

public class IronSource
{
    public static IronSource Agent { get; private set; } = new IronSource();
    static IronSource() => SdkLoop.Resetting += () => Agent = new IronSource();

    public string AppKey { get; private set; }
    public string UserId { get; private set; }
    public bool IsPaused { get; private set; }
    public Dictionary<string, string> RewardedVideoServerParams { get; private set; }
    public readonly List<string> ShownPlacements = new List<string>();
    bool available, rewards;

    /// <summary>
    /// The ad units are ignored, and nothing starts loading until a test calls
    /// TestMakeRewardedVideoReady.
    /// </summary>
    public void init(string appKey, params string[] adUnits) => AppKey = appKey;
    public void validateIntegration() { }
    /// <summary>
    /// This is always empty here, while the real SDK returns the device's advertising id.
    /// </summary>
    public string getAdvertiserId() => string.Empty;
    public void setUserId(string userId) => UserId = userId;
    public void onApplicationPause(bool isPaused) => IsPaused = isPaused;
    public void setRewardedVideoServerParams(Dictionary<string, string> parameters) => RewardedVideoServerParams = new Dictionary<string, string>(parameters);
    public void clearRewardedVideoServerParams() => RewardedVideoServerParams = null;
    public bool isRewardedVideoAvailable() => available;

    public void showRewardedVideo() => showRewardedVideo("DefaultRewardedVideo");
    public void showRewardedVideo(string placementName)
    {
        // With no video ready, the call does nothing and raises no event, whereas the real SDK
        // reports a failed show.
        if (!available) return;
        ShownPlacements.Add(placementName);
        available = false;
        bool reward = rewards;
        SdkLoop.Later(() =>
        {
            IronSourceEvents.Availability(false);
            if (reward) IronSourceEvents.Rewarded(new IronSourcePlacement(placementName, "Reward", 1));
            IronSourceEvents.Closed();
        });
    }

    // Test hook: a rewarded video becomes available (next frame); when shown it is watched to the end if rewarded is true.
    public void TestMakeRewardedVideoReady(bool rewarded = true)
    {
        available = true;
        rewards = rewarded;
        SdkLoop.Later(() => IronSourceEvents.Availability(true));
    }
}
