/*
 * Displays one leaderboard category card in one of three states: locked, not yet placed (with the
 * best score if there is one), or placed (with full stats and a rank-tiered banner, rod and
 * emblem). OnEnable works out the unlock level for the card's outpost type and writes it into a
 * label template that Awake captured. Unity runs Awake before OnEnable, so the template exists
 * before its first use. Populate picks the state from the player's level and the scores, and
 * records the not-yet-placed case in hasntPlaced. UE_Click reads that flag and opens the
 * leaderboard inspector only for an unlocked card that has placed.
 */
using Daldatec;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal sealed class LeaderboardProfileElement : MonoBehaviour {
  [Serializable]
  private class Components {
    [SerializeField] internal TextMeshProUGUI contextTitleLabel;
    [SerializeField] internal GameObject forceFactorUnlockContainer;
    [SerializeField] internal GameObject statsContainer;
    [SerializeField] internal GameObject nonPlacementContainer;

    [SerializeField] internal Image bannerImage;
    [SerializeField] internal Image bannerRodImage;
    [SerializeField] internal Image placeImage;

    [SerializeField] internal TextMeshProUGUI placeLabel;

    [SerializeField] internal TextMeshProUGUI forceFactorLevelText;
    [SerializeField] internal TextMeshProUGUI currentLabel;
    [SerializeField] internal TextMeshProUGUI yourBestLabel;
    [SerializeField] internal TextMeshProUGUI yourBestLabelNonPlacement;

    [SerializeField] internal GameObject personalBestContainer;
  }

  [Serializable]
  private class Data {
    [SerializeField] internal bool formatAsTime;
    
    [SerializeField] internal int forceFactorUnlockLevel;

    [SerializeField] internal OvermapOutpostType overmapOutpostType;
    [SerializeField] internal string[] outposts;
    [SerializeField] internal string metric;

    /// <summary>
    /// Not serialized and starts false, so an unlocked card stays clickable until a Populate call
    /// finds no placement.
    /// </summary>
    internal bool hasntPlaced;
    
    [SerializeField] internal Sprite firstPlaceBanner;
    [SerializeField] internal Sprite secondPlaceBanner;
    [SerializeField] internal Sprite lowPlacementBanner;

    [SerializeField] internal Sprite firstPlaceBannerRod;
    [SerializeField] internal Sprite secondPlaceBannerRod;
    [SerializeField] internal Sprite lowPlacementBannerRod;
    
    [SerializeField] internal Sprite firstPlaceEmblem;
    [SerializeField] internal Sprite secondPlaceEmblem;
    [SerializeField] internal Sprite lowPlacementEmblem;
  }

  [SerializeField] Components _components;
  [SerializeField] Data _data;

  internal string[] outposts { get { return _data.outposts; } }
  internal string metric { get { return _data.metric; } }

  /// <summary>
  /// A current score of exactly 0 counts as not placed. Every container is hidden first so only the
  /// view for the current state stays active. While locked, only the unlock container shows and
  /// hasntPlaced keeps its old value.
  /// </summary>
  internal void Populate(float best, float current, int position) {
    _components.statsContainer.SetActive(false);
    _components.nonPlacementContainer.SetActive(false);
    // Compares against the level that OnEnable derived, not the serialized value.
    _components.forceFactorUnlockContainer.SetActive(ProgressionDataManager.PlayerLevel < _data.forceFactorUnlockLevel);

    if (ProgressionDataManager.PlayerLevel >= _data.forceFactorUnlockLevel) {
      if (current == 0f) {
        _components.nonPlacementContainer.SetActive(true);
        _data.hasntPlaced = true;

        if (best > 0f) {
          // With formatAsTime the HHMMSS formatter is used; otherwise the float's default
          // ToString.
          string bestStat = _data.formatAsTime ? LeaderboardManager.scoreFormatterHHMMSS(best) : best.ToString();
          _components.yourBestLabelNonPlacement.text = "Your Best: " + bestStat;
        } else {
          // A best of 0 or below shows no best line at all.
          _components.yourBestLabelNonPlacement.text = string.Empty;
        }
      } else {
        _data.hasntPlaced = false;

        _components.statsContainer.SetActive(true);

        _components.placeLabel.text = position.ToString();

        string currentStat = _data.formatAsTime ? LeaderboardManager.scoreFormatterHHMMSS(current) : current.ToString();
        _components.currentLabel.text = currentStat;
        string bestStat = _data.formatAsTime ? LeaderboardManager.scoreFormatterHHMMSS(best) : best.ToString();
        _components.yourBestLabel.text = "Your Best: " + bestStat;

        // Position 1 gets the first-place sprite. Any other position below 3, including 0, gets
        // the second-place sprite, and 3 or more gets the low-placement one. The rod and emblem
        // below use the same tiering.
        Sprite banner = _data.lowPlacementBanner;
        if (position < 3) {
          banner = position == 1 ? _data.firstPlaceBanner : _data.secondPlaceBanner;
        }
        _components.bannerImage.sprite = banner;

        Sprite bannerRod = _data.lowPlacementBannerRod;
        if (position < 3) {
          bannerRod = position == 1 ? _data.firstPlaceBannerRod : _data.secondPlaceBannerRod;
        }
        _components.bannerRodImage.sprite = bannerRod;

        Sprite placeEmblem = _data.lowPlacementEmblem;
        if (position < 3) {
          placeEmblem = position == 1 ? _data.firstPlaceEmblem : _data.secondPlaceEmblem;
        }
        _components.placeImage.sprite = placeEmblem;

        // personal best container
        _components.personalBestContainer.SetActive(best == current);
      }
    }
  }

  // UnityEvent
  public void UE_Click() {
    // Blocks the click until a Populate call has found a placement.
    if (_data.hasntPlaced) return;
    // Checks the lock again because the player's level can change after Populate ran.
    if (ProgressionDataManager.PlayerLevel < _data.forceFactorUnlockLevel) return;
    SingleMonoBehaviour<LeaderboardManager>.instance.ShowLeaderboardInspector(_data.outposts, _data.metric);
  }

  private void OnEnable() {
    // Overwrites the serialized unlock level on every enable, so the outpost type alone decides
    // it.
    _data.forceFactorUnlockLevel = ProgressionFeatureManager.AB_OutpostUnlockLevel(_data.overmapOutpostType);
    // Fills the [LEVEL] placeholder from the cached template. Replacing inside the live text would
    // lose the placeholder after the first enable.
    _components.forceFactorLevelText.text = ffLevelText.Replace("[LEVEL]", _data.forceFactorUnlockLevel.ToString());
  }

  private void Awake() {
    // Reads the label's authored text before OnEnable overwrites it.
    ffLevelText = _components.forceFactorLevelText.text;
  }

  // cached values
  string ffLevelText = "";
}
