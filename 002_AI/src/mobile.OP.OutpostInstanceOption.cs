/*
 * Draws one row of the outpost instance list from an instance id and a player count: name, count,
 * full or active status, and whether it is locked, current or joinable. Joining hides the overmap
 * if it is present, sets the lobby id and logs an analytics event.
 */
using TMPro;
using UnityEngine;
using static u.BellaRenChat;

public class OutpostInstanceOption : MonoBehaviour
{
    [SerializeField]
    Components _components;

    byte instanceId;
    byte playerCount;
    internal void Populate(byte _instanceId, byte _playerCount)
    {
        instanceId = _instanceId;
        playerCount = _playerCount;

        // With a lobbyCount of 4, instance 6 gives displayId 2. That selects enum value 3 and the
        // name at index 2.
        int displayId = instanceId % UGen.lobbyCount;
        OvermapOutpostType outpostType = (OvermapOutpostType)(displayId + 1);
        int maxPlayers = BackyardBrawlUtils.IsPvP(outpostType) ? NetworkManager.maxPlayersInPvPLobby : NetworkManager.maxPlayersInLobby;

        _components.instance.text = instanceId.ToString();
        // The count is clamped to the maximum, so the label never exceeds it, for example "8/8". A
        // full lobby counts as full when the count equals the maximum.
        playerCount = (byte)Mathf.Min(playerCount, maxPlayers);
        bool isFull = playerCount >= maxPlayers;
        _components.playerCount.text = $"{playerCount}/{maxPlayers}";
        _components.outpostName.text = commonsInstanceNames[displayId];
        _components.status.text = isFull ? "FULL" : "ACTIVE";

        bool isYou = NetworkManager.commonsInstance == instanceId;
        // Locked rows only show the lock icon and return early. The player's current instance and
        // admins are never locked.
        if (!isYou && !LoginManager.isAdmin && !ProgressionFeatureManager.CheckIfOutpostUnlocked(outpostType))
        {
            _components.lockIcon.gameObject.SetActive(true);
            _components.button.SetActive(false);
            _components.youAreHere.SetActive(false);
            _components.selection.SetActive(false);
            return;
        }

        // The join button appears only for other instances, and only when they are not full or the
        // player is an admin.
        _components.button.SetActive(!isYou && (!isFull || LoginManager.isAdmin));
        _components.youAreHere.SetActive(isYou);
        _components.selection.SetActive(isYou);
        _components.lockIcon.gameObject.SetActive(false);
    }

    [System.Serializable]
    class Components
    {
        [SerializeField]
        internal TextMeshProUGUI instance, outpostName, playerCount, status;
        [SerializeField]
        internal GameObject selection, button, youAreHere, lockIcon;
    }

    public void UE_Join()
    {
        PersistantSingletonMonobehaviour<OvermapManager>.instance?.HideAndClose();
        NetworkManager.SetLobbyId(instanceId);
        UGen.GALogEvent("Set_SwitchCommons");
    }
}
