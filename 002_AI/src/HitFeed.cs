/*
 * Queues feed events, both combat hits and playground events such as keep-away and infection, and
 * shows them one at a time on fixed pools of prefab entries. Register methods add items to one
 * FIFO queue. Update takes one item off once the current delay has passed, sends
 * PlaygroundFeedData to the playground pool and everything else to the hit pool, and sets the next
 * allowed time by item kind. Each show reuses the oldest pooled entry and moves it to the top of
 * the hierarchy. OnEnable clears the feed and hooks the keep-away and infection events.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using MiniGame;
using TMPro;
using EvviNex;
using UnityEngine.Events;
using DarkTonic.MasterAudio;
using UI;
using u;

/// <summary>
/// comboNum is -1 when no count is given; RegisterHit passes its qty here.
/// </summary>
public class HitFeedData
{
  public HitType hitType;
  public int comboNum;

  public HitFeedData(HitType type, int combo = -1)
  {
    this.hitType = type;
    this.comboNum = combo;
  }
}

/// <summary>
/// Names not given are stored as "", which the playground element's text choices read.
/// </summary>
public class PlaygroundFeedData : HitFeedData
{
  public string targetName;
  public string aggressorName;

  public PlaygroundFeedData(HitType type, string target) : base(type, -1)
  {
    this.hitType = type;
    this.targetName = target;
    this.aggressorName = "";
  }

  public PlaygroundFeedData(HitType type, string aggressor, string target) : base(type, -1)
  {
    this.hitType = type;
    this.targetName = target;
    this.aggressorName = aggressor;
  }

  public PlaygroundFeedData(HitType type) : base(type, -1)
  {
    this.hitType = type;
    this.targetName = "";
    this.aggressorName = "";
  }
}

public class HitFeed : SingleMonoBehaviour<HitFeed>
{
  [SerializeField]
  float feedDelay = 2f;
  [SerializeField]
  float playgroundDelay = 2.5f;
  [SerializeField]
  float rampageDelay = 3.5f;
  /// <summary>
  /// Number of entries built per pool in Awake; ExecuteHit reads index 0, so it must be at least 1.
  /// </summary>
  [SerializeField]
  int feedSize = 2;
  [SerializeField]
  HitFeedElement hitEntryPrefab;
  [SerializeField]
  HitFeedElement playgroundEntryPrefab;
  [SerializeField]
  Transform parentAnchor;

  List<HitFeedElement> hitEntries = new List<HitFeedElement>();
  List<HitFeedElement> playgroundEntries = new List<HitFeedElement>();
  /// <summary>
  /// Both kinds share this FIFO, so a playground item waits behind any combat items queued before
  /// it.
  /// </summary>
  Queue<HitFeedData> hitQueue = new Queue<HitFeedData>();

  /// <summary>
  /// Time.time before which no new item may show; 0 lets the next item show on the next frame.
  /// </summary>
  float currentDelayTimestamp = 0f;

  protected override void Awake()
  {
    base.Awake();

    // Each entry starts hidden through ResetAnim.
    for (int i = 0; i < feedSize; ++i)
    {
      HitFeedElement hitEntry = Instantiate(hitEntryPrefab.gameObject, parentAnchor, false).GetComponent<HitFeedElement>();
      hitEntry.ResetAnim();
      hitEntries.Add(hitEntry);

      HitFeedElement playgroundEntry = Instantiate(playgroundEntryPrefab.gameObject, parentAnchor, false).GetComponent<HitFeedElement>();
      playgroundEntry.ResetAnim();
      playgroundEntries.Add(playgroundEntry);
    }
  }

  void OnEnable()
  {
    // Clearing first drops items queued while the feed was disabled.
    ResetFeed();

    EventEx.AddOnce(ref KeepAway.ballDropped, RegisterDropBall);
    EventEx.AddOnce(ref KeepAway.ballPickedUp, RegisterPickupBall);
    EventEx.AddOnce(ref KeepAway.ballTransferred, RegisterTransferBall);
    EventEx.AddOnce(ref Infection.onInfected, RegisterInfectionTag);
  }

  /// <summary>
  /// Example: a playground item taken at time 10 blocks the queue until 12.5, and a combat item
  /// until 12, with the default delays.
  /// </summary>
  void Update()
  {
    if (UnityEngine.Time.time < currentDelayTimestamp || hitQueue.Count < 1)
    {
      return;
    }

    HitFeedData nextHit = hitQueue.Dequeue();

    // The check is for the exact type, and the matching ExecuteHit overload is picked from the
    // static type, hence the cast.
    if (nextHit.GetType() == typeof(PlaygroundFeedData))
    {
      currentDelayTimestamp = UnityEngine.Time.time + playgroundDelay;
      ExecuteHit((PlaygroundFeedData)nextHit);
    }
    else
    {
      currentDelayTimestamp = UnityEngine.Time.time + feedDelay;
      ExecuteHit(nextHit);
    }
  }

  /// <summary>
  /// Hides every entry, drops pending items and allows the next item to show at once.
  /// </summary>
  public void ResetFeed()
  {
    for (int i = 0; i < hitEntries.Count; ++i)
    {
      hitEntries[i].ResetAnim();
    }
    for (int i = 0; i < playgroundEntries.Count; ++i)
    {
      playgroundEntries[i].ResetAnim();
    }
    hitQueue.Clear();
    currentDelayTimestamp = 0f;
  }

  public void RegisterHit(HitType hitType, int qty = 1)
  {
    // Only combat hits are suppressed in playground and race modes; playground registrations are
    // always queued.
    if (ScoreManager.isPlayground || NetworkManager.isPlayground || NetworkManager.isRace) { return; }

    hitQueue.Enqueue(new HitFeedData(hitType, qty));
  }

  public void RegisterDropBall(PlayerCharacter pc)
  {
    RegisterPlaygroundHit(HitType.KeepAwayDrop, pc.GetName());
  }

  public void RegisterPickupBall(PlayerCharacter pc)
  {
    RegisterPlaygroundHit(HitType.KeepAwayPickup, pc.GetName());
  }

  public void RegisterTransferBall(PlayerOrAi aggressorPC, PlayerOrAi targetPC)
  {
    RegisterPlaygroundHit(HitType.KeepAwayTransfer, aggressorPC.GetName(), targetPC.GetName());
  }

  public void RegisterInfectionTag(PlayerOrAi aggressorPC, PlayerOrAi targetPC)
  {
    // A missing aggressor becomes "", which the playground element shows as an unattributed
    // infection.
    RegisterPlaygroundHit(HitType.InfectionTag, aggressorPC == null ? "" : aggressorPC.GetName(), targetPC.GetName());
  }

  public void RegisterPlaygroundHit(HitType hitType, string name)
  {
    hitQueue.Enqueue(new PlaygroundFeedData(hitType, name));
  }

  public void RegisterPlaygroundHit(HitType hitType, string aggressor, string target)
  {
    hitQueue.Enqueue(new PlaygroundFeedData(hitType, aggressor, target));
  }

  public void RegisterHitByType(HitType hitType)
  {
    hitQueue.Enqueue(new PlaygroundFeedData(hitType));
  }

  /// <summary>
  /// With a pool [A, B], A is reset and reused and the list becomes [B, A], so the next item uses
  /// B. The cast needs the playground prefab to carry HitFeedPlaygroundElement.
  /// </summary>
  void ExecuteHit(PlaygroundFeedData data)
  {
    // Update queue
    HitFeedPlaygroundElement feedEntry = (HitFeedPlaygroundElement)playgroundEntries[0];
    feedEntry.ResetAnim();
    playgroundEntries.RemoveAt(0);
    playgroundEntries.Add(feedEntry);

    // Sort in hierarchy
    feedEntry.transform.SetAsFirstSibling();

    // Play animation
    feedEntry.SetData(data);
    feedEntry.ExecuteAnim();
  }

  /// <summary>
  /// Same rotation as the playground overload, on the combat pool.
  /// </summary>
  void ExecuteHit(HitFeedData data)
  {
    // Update queue
    HitFeedElement feedEntry = hitEntries[0];
    feedEntry.ResetAnim();
    hitEntries.RemoveAt(0);
    hitEntries.Add(feedEntry);

    // Sort in hierarchy
    feedEntry.transform.SetAsFirstSibling();

    // Play animation
    feedEntry.SetData(data);
    feedEntry.ExecuteAnim();
  }
}
