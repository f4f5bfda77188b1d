/*
 * Shows or hides each match HUD widget for the current mode whenever RefreshForContext runs. Chat,
 * timer and prologue appear in active non-race matches. The tug-of-war scoreboard appears in
 * rampage or any deathmatch, race placement only in races, the team row in deathmatch or
 * infection, and the roulette picker in infection. It also toggles the shared minimap, which
 * belongs to a different singleton.
 */
using MiniGame;
using EvviNex;
using UnityEngine;

internal sealed class HUDMatch : HUDBehaviour<HUDMatch>
{
  [SerializeField]
  private HUDMatch.Components _components;

  protected override GameObject container => this._components.container;

  protected override void Awake() => base.Awake();

  internal void SetVisible(bool value) => this.container.SetActive(value);

  internal override void Refresh()
  {
  }

  internal override void RefreshForContext()
  {
        // Returns early when the components block is not assigned.
        if (_components == null)
            return;

        (_components.chat)?.gameObject.SetActive(GameStateManager.isInActiveMatch && !ScoreManager.isRace);
        (_components.rampageCount)?.gameObject.SetActive(ScoreManager.isRampage);
        (_components.tugOfWarScoreboard)?.gameObject.SetActive(ScoreManager.isRampage || ScoreManager.isDeathMatchAny);
        (_components.timer)?.gameObject.SetActive(GameStateManager.isInActiveMatch && !ScoreManager.isRace);
        // The timer moves to its alternate position under the same condition that shows the
        // tug-of-war scoreboard.
        this._components.timer?.SetAltPosition(ScoreManager.isRampage || ScoreManager.isDeathMatchAny);
        this._components.racePlace?.SetActive(ScoreManager.isRace);
        this._components.teamRow?.SetActive(ScoreManager.isDeathMatchAny || ScoreManager.isInfection);
        this._components.roulettePicker?.SetActive(ScoreManager.isInfection);
        (_components.killFeed)?.gameObject.SetActive(GameStateManager.isInActiveMatch);
        (SingleMonoBehaviourAuto<MinimapController>.instance).gameObject.gameObject.SetActive((GameStateManager.isInActiveMatch || BackyardBrawlMiniGame.SessionIsActive) && !ScoreManager.isRace && !GameStateManager.isPreviewMode);
        (_components.matchPrologue)?.gameObject.SetActive(GameStateManager.isInActiveMatch && !ScoreManager.isRace);
    }

  [System.Serializable]
  private class Components
  {
    [SerializeField]
    internal GameObject container;
    [SerializeField]
    internal TimerHudController timer;
    [SerializeField]
    internal RectTransform tugOfWarScoreboard;
    [SerializeField]
    internal RectTransform rampageCount;
    [SerializeField]
    internal RectTransform racePlace;
    [SerializeField]
    internal RectTransform teamRow;
    [SerializeField]
    internal RectTransform roulettePicker;
    [SerializeField]
    internal RectTransform matchPrologue;
    [SerializeField]
    internal RectTransform killFeed;
    [SerializeField]
    internal RectTransform hitFeed;
    [SerializeField]
    internal RectTransform chat;
  }
}
