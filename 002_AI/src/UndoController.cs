/*
 * Handles the undo bar's buttons. Undo and redo log analytics events and then call UndoStack. The
 * scene-size toggle asks SaveLoadManager to switch size and shows the result on the icon and
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class UndoController : SingleMonoBehaviour<UndoController>
{
    [SerializeField] private GameObject makeBiggerButton;
    [SerializeField] private Image toggleSize;
    [SerializeField] private TextMeshProUGUI toggleSizeText;
    [SerializeField] private Sprite bigSize;
    [SerializeField] private Sprite smallSize;

    public void UE_Undo()
    {
        UGen.GALogEventWithCondition("HBBD_Undo", NetworkManager.isPersonalDaldatec, AnalyticsEventFlags.None);
        UGen.GALogEvent("BuildTapUndo", AnalyticsEventFlags.None);
        UndoStack.Undo();
    }

    public void UE_Redo()
    {
        UGen.GALogEventWithCondition("HBBD_Redo", NetworkManager.isPersonalDaldatec, AnalyticsEventFlags.None);
        UGen.GALogEvent("BuildTapRedo", AnalyticsEventFlags.None);
        UndoStack.Redo();
    }

    public void UE_ToggleScene()
    {
        var newSceneSize = SingleMonoBehaviour<SaveLoadManager>.instance.ToggleScene();
        UpdateToggleSceneIcon(newSceneSize);
    }

    /// <summary>
    /// The icon shows the action that is available: a large scene offers "reduce map", any other
    /// size offers "expand map".
    /// </summary>
    public void UpdateToggleSceneIcon(SaveLoadManager.SceneSize sceneSize)
    {
        if (sceneSize == SaveLoadManager.SceneSize.Large)
        {
                toggleSize.sprite = smallSize;
                toggleSizeText.SetText("reduce map");
        }
        else
        {
            toggleSize.sprite = bigSize;
            toggleSizeText.SetText("expand map");
        }
    }

    /// <summary>
    /// The make-bigger button is shown only when the level is not a gizmo level,
    /// NetworkManager.isPersonalDaldatec is false and the player is not in pre-lobby, whatever show
    /// is.
    /// </summary>
    public void ShowUndoGroup( bool show )
    {
        gameObject.SetActive( show );
        makeBiggerButton.SetActive( !SaveLoadManager.isLevelGizmo && !NetworkManager.isPersonalDaldatec && !NetworkManager.isPreLobby );
    }
}
