/*
 * Shows local health as a fill bar plus a trailing delta bar that lags behind drops. Each frame
 * UpdateHealth reads the player's hp, or the driven gizmo's hp while driving, as a 0–1 ratio. It
 * swaps cosmetics when that source changes and compares the ratio with the last one stored for the
 * source to raise increase or reduction events. On a drop the delta bar jumps to the old ratio,
 * holds for deltaCatchupWaitDuration, then shrinks toward the new one at deltaCatchupScale per
 * second. Low and safe events fire only when lowHealthRatio is crossed.
 */
using UnityEngine;
using UnityEngine.UI;

internal class HUDHealthBar : SingleMonoBehaviourAuto<HUDHealthBar>
{
  [SerializeField]
  private HUDHealthBar.Data _data;
  [SerializeField]
  private HUDHealthBar.Components _components;
  [SerializeField]
  private HUDHealthBar.Events _events;

  private void Update() => this.UpdateHealth();

  internal void RefreshForContext()
  {
    // Visible in an active match or preview, or in a PvP outpost during a brawl session, but not
    // while restarting or during an active race. Because the stored ratios reset to 1, the next
    // frame treats any health below full as a drop from full. Setting isPlayer to true makes a
    // driving player switch to gizmo cosmetics.
    bool enabled = (GameStateManager.isInActiveMatch || GameStateManager.isPreviewMode || GameStateManager.IsPvPOutpost && BackyardBrawlMiniGame.SessionIsActive) && !GameStateManager.isRestarting && !MiniGame.RaceComposable.HasActiveGame;
    this._components.container.SetActive(enabled);
    this._components.loadoutRectTransform.anchoredPosition = enabled ? this._data.battleLoadoutPosition : this._data.passibleLoadoutPosition;
    this._data.isPlayer = true;
    this._data.deltaPlayerRatio = 1f;
    this._data.deltaGizmoRatio = 1f;
    this._data.deltaCatchupTime = Time.time;
  }

  internal void UpdateHealth()
  {
    if (PlayerCharacter.localInstance == null)
      return;
    float ratio = 0.0f;
    float priorRatio = 0.0f;
    bool tookDamage = false;
    if (PlayerCharacter.localInstance.isDriving)
    {
      u.Gizmo localInstance = u.Gizmo.localInstance;
      ratio = localInstance.hp / localInstance.maxHp;
      priorRatio = this._data.deltaGizmoRatio;
      // isPlayer still being true means the last frame showed player health. previousRatio takes
      // the current ratio so the delta bar does not trail from the player's value.
      if (this._data.isPlayer)
      {
        this._data.previousRatio = ratio;
        this.OnChangeToGizmoHealth();
      }
      if ((double) ratio > (double) this._data.deltaGizmoRatio)
        this.OnHealthIncreased();
      else if ((double) ratio < (double) this._data.deltaGizmoRatio)
      {
        // The delta bar starts from the ratio before this frame's hit and waits until
        // deltaCatchupTime before shrinking.
        this._data.previousRatio = priorRatio;
        this.OnHealthReduced();
        this._data.deltaCatchupTime = Time.time + this._data.deltaCatchupWaitDuration;
        tookDamage = true;
      }
      this._data.deltaGizmoRatio = ratio;
    }
    else
    {
      ratio = PlayerCharacter.localInstance.hp / PlayerCharacter.localInstance.maxHp;
      priorRatio = this._data.deltaPlayerRatio;
      // Same source-switch handling as the gizmo branch, in the other direction.
      if (!this._data.isPlayer)
      {
        this._data.previousRatio = ratio;
        this.OnChangedToPlayerHealth();
      }
      if ((double) ratio > (double) this._data.deltaPlayerRatio)
        this.OnHealthIncreased();
      else if ((double) ratio < (double) this._data.deltaPlayerRatio)
      {
        this._data.previousRatio = priorRatio;
        this.OnHealthReduced();
        this._data.deltaCatchupTime = Time.time + this._data.deltaCatchupWaitDuration;
        tookDamage = true;
      }
      this._data.deltaPlayerRatio = ratio;
    }
    this._components.healthFillImage.fillAmount = ratio;
    this._components.healthFillImage.color = this._data.colorOverFill.Evaluate(ratio / 1f);
    // `|` binds tighter than `&&`, so this reads as previousRatio > ratio and (wait elapsed or hit
    // this frame). On a hit frame the bar snaps to the old ratio without shrinking.
    if ((double) this._data.previousRatio > (double) ratio && (double) Time.time >= (double) this._data.deltaCatchupTime | tookDamage)
    {
      if (!tookDamage)
        this._data.previousRatio = Mathf.Max(this._data.previousRatio - Time.deltaTime * this._data.deltaCatchupScale, ratio);
      this._components.deltaHealthFillImage.color = this._data.colorOverFill.Evaluate(this._data.previousRatio / 1f);
      this._components.deltaHealthFillImage.fillAmount = this._data.previousRatio;
    }
    if (ratio <= this._data.lowHealthRatio)
      this.OnHealthLow();
    else
      this.OnHealthSafe();
  }

  private void OnHealthIncreased()
  {
    // Rate-limits the increase event: with the default 0.5 s cooldown, healing every frame raises
    // it at most twice a second.
    if ((double) this._data.healthIncreaseAllowInvokeTime > (double) Time.time)
      return;
    this._data.healthIncreaseAllowInvokeTime = Time.time + this._data.healthIncreaseInvokeCooldown;
    this._events.onHealthIncreased.Invoke();
  }

  private void OnHealthReduced() => this._events.onHealthReduced.Invoke();

  private void OnHealthLow()
  {
    // healthIsLow makes low and safe edge-triggered, so each event fires once per crossing rather
    // than every frame.
    if (this._data.healthIsLow)
      return;
    this._data.healthIsLow = true;
    this._events.onHealthLow.Invoke();
  }

  private void OnHealthSafe()
  {
    if (!this._data.healthIsLow)
      return;
    this._data.healthIsLow = false;
    this._events.onHealthSafe.Invoke();
  }

  private void OnChangeToGizmoHealth()
  {
    this._data.isPlayer = false;
    this._components.gizmoHealthCosmeticsContainer.SetActive(true);
    this._components.gizmoHealthOutlineContainer.SetActive(true);
    this._components.playerHealthCosmeticsContainer.SetActive(false);
  }

  private void OnChangedToPlayerHealth()
  {
    this._data.isPlayer = true;
    this._components.gizmoHealthCosmeticsContainer.SetActive(false);
    this._components.gizmoHealthOutlineContainer.SetActive(false);
    this._components.playerHealthCosmeticsContainer.SetActive(true);
  }

  [System.Serializable]
  private class Components
  {
    [SerializeField]
    internal Image deltaHealthFillImage;
    [SerializeField]
    internal Image healthFillImage;
    [SerializeField]
    internal GameObject container;
    [SerializeField]
    internal GameObject playerHealthCosmeticsContainer;
    [SerializeField]
    internal GameObject gizmoHealthCosmeticsContainer;
    [SerializeField]
    internal GameObject gizmoHealthOutlineContainer;
    [SerializeField]
    internal RectTransform loadoutRectTransform;
  }

  [System.Serializable]
  private class Events
  {
    [SerializeField]
    internal UnityEngine.Events.UnityEvent onHealthLow;
    [SerializeField]
    internal UnityEngine.Events.UnityEvent onHealthSafe;
    [SerializeField]
    internal UnityEngine.Events.UnityEvent onHealthIncreased;
    [SerializeField]
    internal UnityEngine.Events.UnityEvent onHealthReduced;
  }

  [System.Serializable]
  private class Data
  {
    /// <summary>
    /// Last ratio seen for each health source; each frame's ratio is compared only with the stored
    /// value for the current source.
    /// </summary>
    internal float deltaPlayerRatio;
    internal float deltaGizmoRatio;
    internal float previousRatio;
    internal bool isPlayer;
    [SerializeField]
    internal float lowHealthRatio;
    [SerializeField]
    internal float deltaCatchupScale;
    [SerializeField]
    internal float deltaCatchupWaitDuration;
    internal float deltaCatchupTime;
    [SerializeField]
    internal float healthIncreaseInvokeCooldown = 0.5f;
    internal float healthIncreaseAllowInvokeTime;
    [SerializeField]
    internal Gradient colorOverFill;
    internal bool healthIsLow;
    [SerializeField]
    internal Vector2 battleLoadoutPosition;
    [SerializeField]
    internal Vector2 passibleLoadoutPosition;
  }
}
