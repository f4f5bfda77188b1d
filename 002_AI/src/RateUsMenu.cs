/*
 * Window asking the player to rate the game. TryShow opens it only after the tutorial is finished,
 * outside the overmap, on accounts at least three whole days old, and only when the stored
 * timestamp allows it. One button opens the market link and blocks the prompt for good; the other
 * postpones it by storing a later timestamp.
 */
using System;
using TMPro;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

sealed class RateUsMenu : SingleWindow<RateUsMenu> {
    [Serializable]
    class Components {
        [SerializeField] internal TextMeshProUGUI titleLabel;
        [SerializeField] internal TextMeshProUGUI footnoteLabel;
    }

    [Serializable]
    class Data {
        [SerializeField] internal string androidTitle;
        [SerializeField] internal string iOSTitle;
        [SerializeField] internal string androidFootnote;
        [SerializeField] internal string iOSFootnote;

        internal string marketTitle => androidTitle;
        internal string marketFootnote => androidFootnote;
    }

    [SerializeField] Components _components;
    [SerializeField] Data _data;

    internal bool TryShow() {
        if (!NUXManager.instance.isFinished || OvermapManager.IsOverMapVisible) {
            return false;
        }

        var accountAge = DateTime.Now - LoginManager.user.createdAt;
        if (accountAge.Days < 3) {
            return false;
        }

        int timestamp = SettingsManager.ratingsMenuTimestamp;
        int nowTimestamp = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        // 86401 seconds, one second more than a day.
        const int dayInSeconds = 24 * 60 * 60 + 1;

        // Example: after No thanks the stored value is now plus 1,209,614 seconds, so this returns
        // false until about 13 days later, when now plus 86401 reaches it.
        if (nowTimestamp + dayInSeconds < timestamp) {
            return false;
        }

        Push();
        return true;
    }

    public override void Push(bool isModal = false) {
        base.Push(isModal);
        _components.titleLabel.text = _data.marketTitle;
        _components.footnoteLabel.text = _data.marketFootnote;
    }

    public void UE_RateOnMarket() {
        Application.OpenURL(BellaRenGlobalConsts.MarketLink);
        // int.MaxValue keeps the timestamp check in TryShow failing on later calls.
        SettingsManager.ratingsMenuTimestamp = int.MaxValue;
        Pop();
    }

    public void UE_NoThanks() {
        SettingsManager.ratingsMenuTimestamp = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + 14 * (24 * 60 * 60 + 1);
        Pop();
    }
}
