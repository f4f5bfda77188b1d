using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The once-a-day event banner shown at start-up: the highest priority banner, with an optional
/// button that runs its action (opening a window) and a close button.
/// </summary>
public class EventBanner : SingleWindow<EventBanner>
{
    const int dayInSeconds = 24 * 60 * 60;

    [SerializeField] private EventBannerData[] banners = new EventBannerData[0];
    [SerializeField] private Image bannerImage;
    [SerializeField] private Button bannerButton;
    [SerializeField] private TMPro.TextMeshProUGUI buttonLabel;
    [SerializeField] private Button closeButton;

    private EventBannerData current;

    /// <summary>True once the player took the banner's action, so start-up stops its own flow.</summary>
    public bool BannerEventTriggered { get; private set; }

    static int Now => (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

    /// <summary>Opens the banner when there is one and a day has passed since it was last shown.</summary>
    public bool Show()
    {
        current = banners.Where(b => b != null).OrderByDescending(b => b.priorityOrder).FirstOrDefault();
        if (current == null || Now - SettingsManager.eventBannerTimestamp < dayInSeconds) return false;
        SettingsManager.eventBannerTimestamp = Now;
        BannerEventTriggered = false;
        if (bannerImage != null) bannerImage.sprite = current.bannerImage;
        if (bannerButton != null) bannerButton.gameObject.SetActive(current.showBannerButton);
        if (buttonLabel != null) buttonLabel.SetText(current.buttonText);
        if (closeButton != null) closeButton.gameObject.SetActive(current.showCloseButton);
        Push();
        return true;
    }

    public void UE_BannerClicked()
    {
        var action = current != null ? current.actionType : EventBannerAction.Close;
        Pop();
        if (action == EventBannerAction.Close) return;
        BannerEventTriggered = true;
        switch (action)
        {
            case EventBannerAction.OpenBuild: SingleWindow<BuildIndexController>.instance?.Push(); break;
            case EventBannerAction.OpenQuickmatch:
            case EventBannerAction.OpenDeathmatch:
            case EventBannerAction.OpenPlayground: SingleWindow<GalleryMenuController>.instance?.Push(); break;
        }
    }

    public void UE_Close() => Pop();
}
