/*
 * Renders one end-of-week reward entry: the position text, the rank-tiered emblem and banner, and
 * up to two reward slots, each with an item icon and a quantity. The outpost and metric properties
 * let the parent window choose which element receives a given reward.
 */
using Daldatec;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal sealed class OutpostMiniGameEndOfWeekElement : MonoBehaviour {
  [Serializable]
  private class Components {
    [SerializeField] internal TextMeshProUGUI positionLabel;
    [SerializeField] internal TextMeshProUGUI scoreLabel;

    [SerializeField] internal Image bannerImage;
    [SerializeField] internal Image placeImage;

    [SerializeField] internal TextMeshProUGUI rewardALabel;
    [SerializeField] internal Image rewardAImage;
    [SerializeField] internal GameObject rewardAContainer;

    [SerializeField] internal TextMeshProUGUI rewardBLabel;
    [SerializeField] internal Image rewardBImage;
    [SerializeField] internal GameObject rewardBContainer;
  }

  [Serializable]
  private class Data {
    [SerializeField] internal string outpost;
    [SerializeField] internal string metric;

    [SerializeField] internal Sprite firstPlaceBanner;
    [SerializeField] internal Sprite secondPlaceBanner;
    [SerializeField] internal Sprite lowPlacementBanner;

    [SerializeField] internal Sprite firstPlaceEmblem;
    [SerializeField] internal Sprite secondPlaceEmblem;
    [SerializeField] internal Sprite lowPlacementEmblem;
  }

  [SerializeField] Components _components;
  [SerializeField] Data _data;

  internal string outpost { get { return _data.outpost; } }
  internal string metric { get { return _data.metric; } }

  internal void Populate(LeaderboardReward leaderboardReward) {
    // placement emblem
    Sprite placeEmblem = _data.lowPlacementEmblem;
    // Position 1 gets the first-place emblem. Other positions below 3 get the second-place emblem,
    // and 3 or more get the low-placement one. The banner uses the same tiering.
    if (leaderboardReward.Position < 3) {
      placeEmblem = leaderboardReward.Position == 1 ? _data.firstPlaceEmblem : _data.secondPlaceEmblem;
    }
    _components.placeImage.sprite = placeEmblem;

    _components.positionLabel.text = $"{leaderboardReward.Position}";

    Sprite banner = _data.lowPlacementBanner;
    if (leaderboardReward.Position < 3) {
      banner = leaderboardReward.Position == 1 ? _data.firstPlaceBanner : _data.secondPlaceBanner;
    }
    _components.bannerImage.sprite = banner;

    // rewards
    _components.rewardAContainer.SetActive(false);
    // Both slots are hidden first so rewards from an earlier Populate do not stay visible.
    _components.rewardBContainer.SetActive(false);
    // Record 0 fills slot A and every later record fills slot B. With three records the third
    // overwrites the second, and with none both slots stay hidden.
    for (int i = 0; i < leaderboardReward.Rewards.Value.RecordsLength; ++i) {
      Daldatec.PackageYield? package = leaderboardReward.Rewards.Value.Records(i);
      // The item kind arrives as raw bytes. It is decoded with Encoding.Default into the key used
      // for the icon lookup.
      ArraySegment<byte> kindBytes = package.Value.Kind.Value.GetValueBytes().Value;
      string kind = Encoding.Default.GetString(kindBytes.Array, kindBytes.Offset, kindBytes.Count);
      Sprite itemIcon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetItemIcon(kind);
      if (i == 0) {
        _components.rewardAContainer.SetActive(true);
        _components.rewardAImage.sprite = itemIcon;
        // Quantity is unwrapped through several nested Value layers before it is formatted.
        _components.rewardALabel.text = package.Value.Quantity.Value.Value.ToString();
      } else {
        _components.rewardBContainer.SetActive(true);
        _components.rewardBImage.sprite = itemIcon;
        _components.rewardBLabel.text = package.Value.Quantity.Value.Value.ToString();
      }
    }
  }
}
