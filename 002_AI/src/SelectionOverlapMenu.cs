/*
 * Lists the blocks under an overlapping hit so the user can choose among them. Open builds one
 * element per collider, using each collider's parent object as the block. Each element starts
 * selected, which adds its block to ConstructionManager's selection. When elements are deselected
 * they call Refresh, and once none is selected the menu closes itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectionOverlapMenu : SingleMonoBehaviour<SelectionOverlapMenu>
{
    internal bool isOpen => content.activeInHierarchy;

    [SerializeField] private SelectionOverlapMenuElement menuElementPrefab;
    [SerializeField] private Transform elementParent;
    [SerializeField] private GameObject content;

    private List<SelectionOverlapMenuElement> overlappedElementList = new List<SelectionOverlapMenuElement>();

    public void Open( Collider[] hits )
    {
        ClearList();
        for( int i = 0; i < hits.Length; i++ )
        {
            // Every hit collider must sit under a parent; that parent is the block that gets
            // listed.
            var block = hits[i].transform.parent.gameObject;
            AddToList( block );
        }

        SingleMonoBehaviour<BuildSelectionController>.instance.PositionSelectionCount( true );

        content.SetActive( true );
    }

    public void UE_Close()
    {
        Close();
    }

    public void Close()
    {
        content.SetActive( false );
        SingleMonoBehaviour<BuildSelectionController>.instance.PositionSelectionCount( false );
    }

    public void Refresh()
    {
        for( int i = 0; i < overlappedElementList.Count; i++ )
        {
            if( overlappedElementList[i].IsSelected )
            {
                return;
            }
        }

        Close();
    }

    private void AddToList( GameObject _selectedBlock )
    {
        var instGO = Instantiate( menuElementPrefab.gameObject );
        instGO.transform.SetParent( elementParent, false );

        var templateElement = instGO.GetComponent<SelectionOverlapMenuElement>();
        overlappedElementList.Add( templateElement );
        templateElement.SetBlock( _selectedBlock );

        templateElement.SetSelected();
    }

    /// <summary>
    /// Destroy is deferred until the end of the frame, but the list is cleared at once, so no later
    /// call sees the old elements.
    /// </summary>
    private void ClearList()
    {
        for( int i = overlappedElementList.Count - 1; i >= 0; i-- )
        {
            Destroy( overlappedElementList[i].gameObject );
        }

        overlappedElementList.Clear();
    }
}
