/*
 * One invite row. Populate stores the profile, requests the portrait, sets the name and then calls
 * Refresh. Refresh asks for the player's session status asynchronously and recolors the row from
 * it, and a click sends a party invite. The row's ugid is read through the stored profile, so it
 * is valid only after Populate.
 */
using UI.Systems.Social;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Testing.Pelvidex
{
    internal sealed class GroupInviteViewFriend : MonoBehaviour
    {
        [System.Serializable]
        private class Components
        {
            [SerializeField]
            internal TextMeshProUGUI nameLabel;

            [SerializeField]
            internal TextMeshProUGUI onlineStatusLabel;

            [SerializeField]
            internal Image portraitImage;

            [SerializeField]
            internal Graphic[] statusColorGraphics;
            
            [SerializeField]
            internal GameObject pendingContainer;
        }

        [System.Serializable]
        private class Data
        {
            internal ProfileData profileData;

            [SerializeField]
            internal Color onlineColor;

            [SerializeField]
            internal Color offlineColor;
            
            [SerializeField]
            internal Color pendingColor;
        }

        #region Member Variables

        [SerializeField]
        private Components _components;

        [SerializeField]
        private Data _data;

        #endregion

        public int ugid => _data.profileData.ugid;

        internal void Populate(ProfileData profileData)
        {
            _data.profileData = profileData;

            AvatarPortraitCache.Get(profileData.ugid, _components.portraitImage);

            _components.nameLabel.text = profileData.name;
            
            Refresh();
        }

        internal void Refresh()
        {
            //Get session status to set the game object state
            u.BellaRenFirebase.GetStatusAsync(_data.profileData.ugid, (ugid, status) =>
            {
                // Unity's overloaded equality makes a destroyed row compare equal to null, so a
                // late callback exits before touching its components.
                if (this == null || gameObject == null)
                {
                    //this would occur if this entry is destroyed before the status is returned
                    return;
                }

                _components.onlineStatusLabel.text = status.GetStatus();

                bool isOnline = status.isOnline;
                
                // The online or offline color is set first; a Pending party status then overrides
                // it with the pending color and shows the pending marker.
                SetStatusColor(isOnline ? _data.onlineColor : _data.offlineColor);
                
                if (PartyManager.instance.GetMemberStatus(_data.profileData.ugid) == u.BellaRenFirebase.PlayerPartyMemberStatus.Pending)
                {
                    _components.pendingContainer.SetActive(true);
                    SetStatusColor(_data.pendingColor);
                }
                else
                {
                    _components.pendingContainer.SetActive(false);
                }
            });
        }

        private void SetStatusColor(Color color)
        {
            foreach (var statusColorGraphic in _components.statusColorGraphics)
            {
                statusColorGraphic.color = color;
            }
        }
        
        #region UE_Functions

        public void UE_Click()
        {
            // Clicks do nothing when the party is full or the player has any status other than
            // Invalid, Pending included, so a second click sends no duplicate invite.
            if (PartyManager.instance.IsFull)
            {
                return;
            }
            
            if (PartyManager.instance.GetMemberStatus(_data.profileData.ugid) !=
                u.BellaRenFirebase.PlayerPartyMemberStatus.Invalid)
            {
                return;
            }

            PartyManager.instance.SendRequest(PartyManagerRequestArgs.Create(LoginManager.ugid, _data.profileData));
            // Shows the pending state at once instead of waiting for the request-added event to
            // trigger a Refresh.
            _components.pendingContainer.SetActive(true);
            SetStatusColor(_data.pendingColor);
        }

        #endregion
    }
}
