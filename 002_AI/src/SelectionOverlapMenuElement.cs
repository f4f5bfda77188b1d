/*
 * One row of the overlap menu, bound to a block. The selected state is kept only as the active
 * state of the background image. Toggling adds or removes the block in ConstructionManager's
 * selection. Unselecting then asks the menu to refresh, so it closes after the last row is
 * cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionOverlapMenuElement : MonoBehaviour
{
    public BuildPaletteItem PaletteItem
    {
        get { return GetComponent<BuildPaletteItem>(); }
    }

    public bool IsSelected
    {
        get { return selectedBG.gameObject.activeSelf; }
    }

    [SerializeField] private Image selectedBG;

    private GameObject selectedBlock;

    public void UE_ToggleSelectedState()
    {
        if( IsSelected ) SetUnselected();
        else SetSelected();
    }

    public void SetSelected()
    {
        if( selectedBlock ) ConstructionManager.AddToSelectedBlockListPublic( selectedBlock );

        selectedBG.gameObject.SetActive( true );
    }

    public void SetUnselected()
    {
        if( selectedBlock ) ConstructionManager.RemoveFromSelectedBlockListPublic( selectedBlock );

        selectedBG.gameObject.SetActive( false );
        SingleMonoBehaviour<SelectionOverlapMenu>.instance.Refresh();
    }

    /// <summary>
    /// The row's icon is built through the block's voxel metadata only when the block has
    /// VoxelData.
    /// </summary>
    public void SetBlock( GameObject _selectedBlock )
    {
        selectedBlock = _selectedBlock;
        if( _selectedBlock.GetComponent<VoxelData>() ) _selectedBlock.GetComponent<VoxelData>().GetMeta().Create( PaletteItem );
    }
}
