/*
 * Shows a locked-feature notice with a header and body from the caller; the main button closes it
 * and starts the save manager's starter gizmo edit, while a background click only closes it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using UI.Systems.Social;

public class PlayTerminalLocked : SingleWindow<PlayTerminalLocked> {
    #region helper classes

    [System.Serializable]
    private class Components {
        [SerializeField] internal TextMeshProUGUI taskHeaderText;
        [SerializeField] internal TextMeshProUGUI taskDetailsText;
    }

    #endregion

    [SerializeField] private Components _components;

    public void Open(string header, string body) {
        _components.taskHeaderText.SetText(header);
        _components.taskDetailsText.SetText(body);
        Push(false);
    }

    public override void Pop() {
        base.Pop();
    }

    public void UE_Click() {
        Pop();
        // Runs after Pop and is skipped when no SaveLoadManager instance exists.
        SingleMonoBehaviour<SaveLoadManager>.instance?.EditStarterGizmo();
    }

    public void UE_ExitViaBackground() {
        Pop();
    }
}
