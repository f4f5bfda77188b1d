/*
 * Drives a compact profile widget that shows the player's portrait, level and XP bar and opens the
 * full profile view when pressed. Each time it is enabled it reloads the portrait and asks the
 * profile view, if one exists, to populate itself when empty. Populate takes a force-factor
 * response and sets the level text, an XP label or a max-level message, and the progress bar's
 * width from the XP ratio.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PersonalProfileWidget : SingleMonoBehaviourAuto<PersonalProfileWidget>
{
    #region Unity Lifecycle

    private void OnEnable()
    {
        PopulatePortrait();

        // The null-conditional skips the call while no PersonalProfileView instance exists.
        SingleWindow<PersonalProfileView>.instance?.PopulateIfEmpty();
    }

    #endregion

    #region Public Methods

    internal bool visible => gameObject.activeInHierarchy;

    internal void PopulatePortrait()
    {
        // The sprite arrives through a callback from the portrait cache, possibly after this
        // method returns.
        AvatarPortraitCache.Get(LoginManager.character.avatar_url, (sprite =>
        {
            _components.image.sprite = sprite;
        }));
    }

    internal void Populate(PlayerForceFactorResponse playerForceFactorResponse)
    {
        _components.level.text = playerForceFactorResponse.player.level.ToString();
        // The max-level text appears once level + 1 reaches Config.levelCap, e.g. with a cap of
        // 50, level 49 already counts as max.
        _components.xpProgressText.text = playerForceFactorResponse.player.level + 1 >= Config.levelCap ? "MAX LEVEL ACHIEVED!" : string.Format("{0}/{1} XP", playerForceFactorResponse.player.progressedXP, playerForceFactorResponse.player.target_xp);

        Vector2 xpProgressBarProgressSize = _components.xpProgressBar.sizeDelta;
        float progress = 0f;

        // A zero target leaves progress at 0 instead of dividing by zero.
        if (playerForceFactorResponse.player.target_xp != 0)
        {
            progress = (float)playerForceFactorResponse.player.progressedXP / playerForceFactorResponse.player.target_xp;
        }

        // The fill width is the bar's width times the ratio and the height is kept, e.g. a
        // 400-wide bar at 150/600 XP gives 100; the ratio is not clamped.
        _components.xpProgressBarProgress.sizeDelta = new Vector2(_components.xpProgressBar.sizeDelta.x * progress, xpProgressBarProgressSize.y);
    }

    #endregion

    #region Serialized Fields

    [SerializeField] private Components _components;

    #endregion

    #region Unity Editor Callable: UE_

    public void UE_ShowProfile()
    {
        SingleWindow<PersonalProfileView>.instance.Push(false);
    }

    public void PlayStarSound()
    {
        MasterAudio.PlaySoundAndForget("StarsPortrait");
    }

    #endregion
    
    [System.Serializable]
    private class Components
    {
        #region Serialized Fields

        [SerializeField] internal Image image;
        [SerializeField] internal TextMeshProUGUI level;
        [SerializeField] internal TextMeshProUGUI xpProgressText;
        [SerializeField] internal RectTransform xpProgressBar;
        [SerializeField] internal RectTransform xpProgressBarProgress;

        #endregion
    }
}
