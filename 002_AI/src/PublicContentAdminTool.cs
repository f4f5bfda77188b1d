/*
 * Admin panel buttons that show the block inspector, force block cost to one or hide the grid.
 * Each toggle keeps its on/off state in the active flag of an indicator GameObject, and every
 * button closes the AdminTool window afterwards.
 */
using UnityEngine;
public class PublicContentAdminTool : MonoBehaviour
{
    [SerializeField] private Components _components;
    void OnEnable()
    {
        // Sync the indicator with the inspector's real visibility on every enable, because
        // UE_ToggleBlockInspector takes its next state from the inspector, not from the indicator.
        bool isBlockInpsectorAdminToolVisible = _components.blockInpsectorAdminTool.gameObject.activeSelf;
        _components.toggleBlockInspector.SetActive(isBlockInpsectorAdminToolVisible);
    }
    public void UE_ToggleBlockInspector()
    {
        bool setToVisibleValue = !_components.blockInpsectorAdminTool.gameObject.activeSelf;
        _components.blockInpsectorAdminTool.gameObject.SetActive(setToVisibleValue);
        _components.toggleBlockInspector.SetActive(setToVisibleValue);
        SingleWindow<AdminTool>.instance.Pop();
    }
    public void UE_ToggleCostOne()
    {
        bool value = !_components.toggleCostOne.activeSelf;
        ConstructionManager.forceBlockCostOne = value;
        _components.toggleCostOne.SetActive(value);
        SingleWindow<AdminTool>.instance.Pop();
    }
    public void UE_ForceHideGrid()
    {
        SingleMonoBehaviour<GameStateManager>.instance.UpdateGridScale(true);
        SingleWindow<AdminTool>.instance.Pop();
    }
    [System.Serializable]
    private class Components
    {
        [SerializeField] public BlockInpsectorAdminTool blockInpsectorAdminTool;
        [SerializeField] public GameObject toggleBlockInspector;
        [SerializeField] public GameObject toggleCostOne;
    }
}
