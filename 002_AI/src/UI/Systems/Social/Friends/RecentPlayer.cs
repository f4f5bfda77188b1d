/*
 * Drives one recent-player row: Populate stores the profile, requests its avatar through a
 * callback and fills the name label, and the profile button opens PeerProfileView.
 */
using TMPro;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Systems.Social.Friends
{
    public class RecentPlayer : MonoBehaviour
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

        public void UE_ShowProfile()
        {
            ShowProfile();
        }

        internal void Populate(ProfileData profileData)
        {
            this.profileData = profileData;
            PopulateProfile(profileData);
        }

        internal void RefreshImage()
        {
            profileData.GetAvatarImage(OnImageSet);
            void OnImageSet(Sprite sprite)
            {
                _components.icon.sprite = sprite;
            }
        }

        private void PopulateProfile(ProfileData profileData)
        {
            RefreshImage();
            
            // Admins see the ugid before the name: ugid 42 and name Sam give "[42] Sam".
            if(LoginManager.user.is_admin)
                _components.nameText.text = $"[{profileData.ugid}] {profileData.name}";
            else
                _components.nameText.text = profileData.name;
        }

        internal void ShowProfile()
        {
            SingleWindow<PeerProfileView>.instance.Show(profileData);
        }

        /// <summary>
        /// Unlike FriendRequest, this does not notify FriendManagerView, so callers must remove the
        /// row from the view's recent list themselves.
        /// </summary>
        internal void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
