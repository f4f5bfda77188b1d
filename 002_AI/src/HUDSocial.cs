/*
 * Shows the social HUD in pre-lobby, a personal base or the commons outpost, but not during an
 * outpost race or brawl session. It shows the home-base buttons only to the base's owner.
 */
using MiniGame;
using UnityEngine;

internal sealed class HUDSocial : HUDBehaviour<HUDSocial>
{
  [SerializeField]
  private HUDSocial.Components _components;

  protected override GameObject container => this._components.container;

  internal override void RefreshForContext()
  {
    bool inSocialContext = NetworkManager.isPreLobby || NetworkManager.isPersonalDaldatec || GameStateManager.IsCommonsOutpost;
    bool inMiniGameSession = MiniGame.OutpostRace.SessionIsActive || BackyardBrawlMiniGame.SessionIsActive;
    this._components.container.SetActive(inSocialContext && !inMiniGameSession);
    // Set apart from the container, so the owner's buttons stay flagged even while the container
    // is hidden.
    this._components.homebaseButtonsContainer.SetActive(NetworkManager.isPersonalDaldatecOwner);
  }

  internal override void Refresh()
  {
  }

  internal void SetVisible(bool value) => this.container.SetActive(value);

  [System.Serializable]
  private class Components
  {
    [SerializeField]
    internal GameObject container;
    [SerializeField]
    internal GameObject homebaseButtonsContainer;
  }
}
