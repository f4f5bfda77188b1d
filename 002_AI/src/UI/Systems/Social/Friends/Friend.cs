/*
 * A player entry in the friends UI that shows one player's avatar, name and online status.
 * Populate stores the profile data and fills in the image and name. UpdateStatus is called on its
 * own with a status, and it colours the status text and the optional background graphics. It also
 * records whether the player is online in a small cache, which starts out invalid. ShowProfile
 * opens the peer profile window with the stored data, so Populate must have been called first.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static u.BellaRenFirebase;
using EvviNex;

namespace UI.Systems.Social.Friends {
    internal sealed class Friend : MonoBehaviour {
        [SerializeField] internal bool pending;

        internal Profile.ProfileData profileData {
            get; private set;
        }
        /// <summary>
        /// True only after UpdateStatus has last been given a status whose isOnline was set.
        /// </summary>
        internal bool isOnline {
            get {
                return onlineCache == OnlineCache.online;
            }
        }

        /// <summary>
        /// Stays true until the first UpdateStatus call, because onlineCache starts at its default
        /// value, invalid. After that call UpdateStatus only ever writes online or offline, so this
        /// reads false.
        /// </summary>
        internal bool isUpdatingOnlineStatus {
            get {
                return onlineCache == OnlineCache.invalid;
            }
        }
        private OnlineCache onlineCache;

        [Serializable] private struct StatusValues {
            [Header("Online Values")]
            [SerializeField] internal string onlineText;
            [SerializeField] internal Color onlineColor;

            [Header("Away Values")]
            [Space(10f)]
            [SerializeField] internal string awayText;
            [SerializeField] internal Color awayColor;

            [Header("Offline Values")]
            [Space(10f)]
            [SerializeField] internal string offlineText;
            [SerializeField] internal Color offlineColor;

            [SerializeField] internal Graphic[] backgroundStatusGraphics;
            [SerializeField] internal Color onlineBackgroundColor;
            [SerializeField] internal Color offlineBackgroundColor;
        }

        [Serializable] private struct Components {
            [Header("Profile")]
            [SerializeField] internal Image icon;
            [SerializeField] internal TextMeshProUGUI nameText;

            [Header("Status")]
            [SerializeField] internal TextMeshProUGUI statusText;
        }

        [SerializeField] private StatusValues _statusValues;
        [SerializeField] private Components _components;

        public void UE_ShowProfile() {
            ShowProfile();
        }

        internal void RefreshImage() {
            // The avatar is loaded through a callback, so the icon keeps its old sprite until
            // GetAvatarImage delivers the new one.
            profileData.GetAvatarImage(sprite => {
                _components.icon.sprite = sprite;
            });
        }

        /// <summary>
        /// Every other member that reads profileData depends on this running first, including
        /// RefreshImage and ShowProfile.
        /// </summary>
        internal void Populate(Profile.ProfileData profileData) {
            this.profileData = profileData;
            PopulateImageAndName();
        }

        private void PopulateImageAndName() {
            RefreshImage();
            // Admins see the id in front of the name. For example, ugid 42 and name "Ann" show as
            // "[42] Ann", while other users see just "Ann".
            if (LoginManager.user.is_admin) _components.nameText.text = $"[{profileData.ugid}] {profileData.name}";
            else _components.nameText.text = profileData.name;
        }

        internal void UpdateStatus(PlayerInfo.Status status) {
            // Unity's overloaded equality makes a destroyed component compare equal to null. A
            // status that arrives after Destroy therefore returns here without touching any UI.
            if (this == null || this.gameObject == null)
                return;

            Color statusColor = GetOnlineStatusColor(status);
            _components.statusText.color = statusColor;

            var statusText = GetOnlineStatusText(status);
            _components.statusText.text = statusText;

            // The background graphics are optional; when the array is null or empty, only the text
            // is updated.
            if (!_statusValues.backgroundStatusGraphics.IsNullOrEmpty()) {
                foreach (var g in _statusValues.backgroundStatusGraphics) {
                    g.color = GetBackgroundColor(status);
                }
            }

            // The cache is written after the visuals, and this is the only place that moves it out
            // of invalid.
            onlineCache = status.isOnline ? OnlineCache.online : OnlineCache.offline;
        }

        private Color GetOnlineStatusColor(PlayerInfo.Status onlineStatus) {
            if (onlineStatus.isOnline) return _statusValues.onlineColor;
            else return _statusValues.offlineColor;
        }

        private Color GetBackgroundColor(PlayerInfo.Status onlineStatus) {
            if (onlineStatus.isOnline) return _statusValues.onlineBackgroundColor;
            else return _statusValues.offlineBackgroundColor;
        }

        /// <summary>
        /// Offline players always show the configured offline text, while online players show
        /// whatever text the status itself reports.
        /// </summary>
        private string GetOnlineStatusText(PlayerInfo.Status onlineStatus) {
            if (!onlineStatus.isOnline) return _statusValues.offlineText;
            return onlineStatus.GetStatus();
        }

        internal void ShowProfile() {
            SingleWindow<PeerProfileView>.instance.Show(this.profileData);
        }
        internal void Destroy() {
            Destroy(gameObject);
        }

        /// <summary>
        /// Invalid is listed first so that it is the default value of an unset field, which marks
        /// "no status received yet".
        /// </summary>
        private enum OnlineCache : byte {
            invalid,
            online,
            offline
        }
    }
}
