using System;
using TMPro;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using u;

internal sealed class LeaderboardLegendElement : MonoBehaviour
{
    [SerializeField]
    private Components _components;
    [SerializeField]
    private Data _data;
    [SerializeField]
    private Events _events;

    /// <summary>
    /// Lets LeaderboardLegends read and assign the legend without calling Populate.
    /// GetClosestToScore writes a new legend here and leaves the labels as they are.
    /// </summary>
    internal LeaderboardLegendRepsonse.Legend legend
    {
        get { return _data.legend; }
        set { _data.legend = value; }
    }

    internal void Populate(LeaderboardLegendRepsonse.Legend legend)
    {
        _data.legend = legend;
        _components.bannerUIContainer.SetActive(transform);

        // A null legend or a ugid of -1 both mean nobody holds this place, so the banner is hidden
        // and the open-slot container is shown instead.
        if(legend == null || legend.ugid == -1)
        {
            _components.bannerUIContainer.SetActive(false);
            _components.positionOpenContainer.SetActive(true);
            return;
        }
        
        
        if(_components.positionOpenContainer != null)
        {
            _components.positionOpenContainer.SetActive(false);
        }
        
        _components.placeLabel.text = legend.position.ToString();
        // scoreFormater is invoked directly, so it must already be assigned on LeaderboardManager
        // when any slot is populated.
        _components.scoreLabel.text = LeaderboardManager.instance.scoreFormater(legend.value);

        // The portrait request starts only once profile data is back, because the fallback avatar
        // comes from that profile.
        ProfileData.Get(legend.ugid, (profileData) =>
        {
            _components.nameLabel.text = profileData.name;
            
            BellaRenFirebase.DownloadPortrait(LeaderboardManager.activeLevelSafeName, legend.ugid, (sprite) =>
            {
                if(sprite == null)
                {
                    // The selfie prompt is shown only when the missing portrait is the local
                    // player's own.
                    if(legend.ugid == LoginManager.ugid)
                    {
                        OutpostMinigameSelfiePrompt.instance.Show();
                    }
                    
                    profileData.GetAvatarImage((profileDataSprite) => { _components.avatarImage.sprite = profileDataSprite; });
                    return;
                }
            
                _components.avatarImage.sprite = sprite;
            });
        });
            
            
        
        
        // The emblem is chosen synchronously, before any callback returns. Any position below 3
        // uses the first-place emblem when it is 1 and the second-place emblem otherwise. Every
        // other position gets the low-placement emblem.
        var sprite1 = _data.lowPlacementEmblem;
        
        if(legend.position < 3)
        {
            sprite1 = legend.position == 1 ? _data.firstPlaceEmblem : _data.secondPlaceEmblem; 
        }
        
        _components.placeImage.sprite = sprite1;
    }

    internal void SetAvatarSprite(Sprite sprite)
    {
        _components.avatarImage.sprite = sprite;
    }

    internal void Replace()
    {
        _events.onReplaced.Invoke();
    }

    internal void Replacing()
    {
        _events.onReplacing.Invoke();
    }

    /// <summary>
    /// Open slots have no legend, so they do not react to a reset.
    /// </summary>
    internal void ResetReplacement()
    {
        if (_data.legend != null)
        {
            _events.onResetReplacement.Invoke();
        }
    }
    
    [Serializable]
    private class Components
    {
        [SerializeField]
        internal GameObject bannerUIContainer;
        [SerializeField]
        internal GameObject positionOpenContainer;
        [SerializeField]
        internal Image placeImage;
        [SerializeField]
        internal TextMeshProUGUI placeLabel;
        [SerializeField]
        internal TextMeshProUGUI nameLabel;
        [SerializeField]
        internal TextMeshProUGUI scoreLabel;
        [SerializeField]
        internal Image avatarImage;
    }
    
    [Serializable]
    private class Data
    {
        [SerializeField]
        internal Sprite firstPlaceEmblem;
        [SerializeField]
        internal Sprite secondPlaceEmblem;
        [SerializeField]
        internal Sprite lowPlacementEmblem;
        internal LeaderboardLegendRepsonse.Legend legend;
    }
    
    [Serializable]
    private class Events
    {
        [SerializeField]
        internal UnityEvent onReplaced;
        [SerializeField]
        internal UnityEvent onReplacing;
        [SerializeField]
        internal UnityEvent onResetReplacement;
    }
}
