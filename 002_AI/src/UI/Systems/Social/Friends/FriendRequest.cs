/*
 * Drives one incoming friend-request row. Populate stores the profile, starts the avatar load and
 * sets the name. Accept and decline send FriendManager request args built from that profile, and
 * the profile button opens PeerProfileView. Destroy tells FriendManagerView to drop the row from
 * its list before destroying the GameObject, which keeps the view's list free of destroyed rows.
 */
using TMPro;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Systems.Social.Friends
{
    internal sealed class FriendRequest : MonoBehaviour
    {
        [SerializeField] private Components _components = default;

        [System.Serializable]
        private struct Components
        {
            [Header("Profile")]
            [SerializeField] internal Image icon;
            [SerializeField] internal TextMeshProUGUI nameText;
        }

        internal ProfileData profileData { get; private set; }

        public void UE_AcceptRequest()
        {
            AcceptRequest();
        }

        public void UE_DeclineRequest()
        {
            DeclineRequest();
        }

        public void UE_ShowProfile()
        {
            ShowProfile();
        }

        /// <summary>
        /// The sprite arrives through the callback, so the icon updates whenever GetAvatarImage
        /// delivers it; call only after Populate has set profileData.
        /// </summary>
        internal void RefreshImage()
        {
            profileData.GetAvatarImage(OnImageSet);
            void OnImageSet(Sprite sprite)
            {
                _components.icon.sprite = sprite;
            }
        }

        internal void Populate(ProfileData profileData)
        {
            this.profileData = profileData;
            RefreshImage();
            _components.nameText.text = profileData.name;
        }

        internal void AcceptRequest()
        {
            FriendManager.instance.AcceptRequest(FriendManagerRequestArgs.Create(profileData));
        }

        internal void DeclineRequest()
        {
            FriendManager.instance.DeclineRequest(FriendManagerRequestArgs.Create(profileData));
        }

        internal void ShowProfile()
        {
            SingleWindow<PeerProfileView>.instance.Show(profileData);
        }

        internal void Destroy()
        {
            FriendManagerView.instance.DestroyedFriendRequest(this);
            Destroy(gameObject);
        }
    }
}
