/*
 * Shows a renovate button in the player's own base outside construction; pressing it removes the
 * player's gizmo, then switches the game into construction state.
 */
using UnityEngine;

public class HomeBaseRenovateButton : SingleMonoBehaviour<HomeBaseRenovateButton>
{
    [SerializeField]
    private GameObject renovateButton;

    public void Refresh() => this.renovateButton.SetActive(NetworkManager.isPersonalDaldatec && !GameStateManager.isStateConstruction && NetworkManager.ownsLevel);

    public void UE_EnterBuildMode()
    {
      PlayerCharacter.localInstance.DestroyGizmo();
      GameStateManager.instance.SetGamestateConstructionWrapper();
    }
}
