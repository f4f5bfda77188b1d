/*
 * Fills one kill-feed row with a boss or regular background, the kill or assist label and the
 * points text. It then activates the row and moves it to first sibling, so the newest entry comes
 * first in the parent's order.
 */
using System;

using UnityEngine;
using TMPro;

internal sealed class OutpostMiniGameKillFeedItem : MonoBehaviour {
  [Serializable]
  private class Components {
    [SerializeField] internal TextMeshProUGUI killTypeLabel;
    [SerializeField] internal TextMeshProUGUI killPointsLabel;
    
    [SerializeField] internal GameObject bossBackground;
    [SerializeField] internal GameObject baddieBackground;
  }

  [SerializeField] Components _components;

  /// <summary>
  /// The first four entries are kills and the last four are assists in the same order, so an assist
  /// sits four places after its kill.
  /// </summary>
  static string[] _killStrings = new string[] {
    "Baddie Kill",
    "Boss Kill!",
    "Gizmo Kill",
    "Player Kill",

    "Baddie Assist",
    "Boss Assist",
    "Gizmo Assist",
    "Player Assist"
  };

  internal void Populate(BackyardBrawlTarget backyardBrawlTarget, bool isAssist, int points) {
    bool isBossBaddie = backyardBrawlTarget == BackyardBrawlTarget.BossBaddie;
    _components.bossBackground.SetActive(isBossBaddie);
    _components.baddieBackground.SetActive(!isBossBaddie);

    // Index is (int)target, plus 8/2 = 4 for an assist. For example, target value 2 as an assist
    // gives 2 + 4 = 6. Target values outside 0 to 3 fall outside the table.
    _components.killTypeLabel.text = _killStrings[(int)backyardBrawlTarget + (isAssist ? _killStrings.Length / 2 : 0)];
    _components.killPointsLabel.text = string.Format("+{0}", points);

    gameObject.SetActive(true);
    transform.SetAsFirstSibling();
  }
}
