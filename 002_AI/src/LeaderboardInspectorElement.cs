/*
 * Draws one leaderboard row from either a profile entry or a legend. Position and value go
 * straight into labels, and the row colour is picked by comparing the entry's ugid with the
 * logged-in player's. The name and avatar are filled in by callbacks from ProfileData. SetColor
 * paints every graphic in selectionGraphics, so the highlight covers whichever graphics the prefab
 * lists there.
 */
using TMPro;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;

internal sealed class LeaderboardInspectorElement : MonoBehaviour
{
    [SerializeField] private Components _components;
    [SerializeField] private Data       _data;

    internal void Populate(LeaderboardProfileResponse.PeerInclusiveCurrent peerInclusiveCurrent,
                           bool useAltColor = false)
    {
        _components.positionLabel.text = peerInclusiveCurrent.position.ToString();
        _components.metricALabel.text = peerInclusiveCurrent.value.ToString();
        // The player's own row always gets selectedColor; other rows use altNonselectedColor when
        // useAltColor is true and nonSelectedColor otherwise.
        var color = peerInclusiveCurrent.ugid == LoginManager.ugid
                        ? _data.selectedColor
                        : useAltColor ? _data.altNonselectedColor : _data.nonSelectedColor;

        SetColor(color);

        // Name and avatar are set inside the callbacks, and the avatar only after the profile has
        // been delivered, so the position and value labels set above are filled first.
        ProfileData.Get(peerInclusiveCurrent.ugid, profileData =>
                                                   {
                                                       _components.nameLabel.text = profileData.name;
                                                       profileData.GetAvatarImage(sprite =>
                                                                                  {
                                                                                      _components.avatarImage.sprite = sprite;
                                                                                  });
                                                   });
    }

    /// <summary>
    /// Same as the profile-entry overload but with no alternate colour, so non-player rows always
    /// use nonSelectedColor.
    /// </summary>
    internal void Populate(LeaderboardLegendRepsonse.Legend legend)
    {
        _components.positionLabel.text = legend.position.ToString();
        _components.metricALabel.text = legend.value.ToString();

        SetColor(legend.ugid == LoginManager.ugid ? _data.selectedColor : _data.nonSelectedColor);

        ProfileData.Get(legend.ugid, profileData =>
                                          {
                                              _components.nameLabel.text = profileData.name;
                                              profileData.GetAvatarImage(sprite =>
                                                                         {
                                                                             _components.avatarImage.sprite = sprite;
                                                                         });
                                          });
    }

    internal void SetColor(Color color)
    {
        foreach(Graphic selectionGraphic in _components.selectionGraphics)
        {
            selectionGraphic.color = color;
        }
    }

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal TextMeshProUGUI positionLabel;
        [SerializeField] internal Image     avatarImage;
        [SerializeField] internal TextMeshProUGUI nameLabel;
        [SerializeField] internal TextMeshProUGUI metricALabel;
        [SerializeField] internal GameObject      metricAContainer;
        [SerializeField] internal Graphic[]       selectionGraphics;
    }

    [System.Serializable]
    private class Data
    {
        /// <summary>
        /// Colours are set in the inspector; selectedColor marks the logged-in player's row.
        /// </summary>
        [SerializeField] internal Color selectedColor;
        [SerializeField] internal Color nonSelectedColor;
        [SerializeField] internal Color altNonselectedColor;
    }
}
