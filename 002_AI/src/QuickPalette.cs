/*
 * Manages a row of QuickPaletteItem slots for the build tool. SetDefaultPalette and the
 * SetQuickItems overloads fill slots from metadata in order. The selected slot is tracked in
 * currentQuickItem, which Start sets to the first slot. SetBlockPreview, SetBlockMat and
 * ToggleOnCurrentQuickItem act on that slot, so they expect Start or Cleanup to have run.
 * SaveQuickPalette stores the filled slots' ids in PlayerPrefs under a key per palette type, and
 * SetDefaultPalette reads them back before it falls back to a supplied default.
 */
using System.Collections.Generic;
using UnityEngine;
using EvviNex;
using UnityEngine.Events;
using System.Linq;

public class QuickPalette : SingleMonoBehaviour<QuickPalette>
{
    public QuickPaletteItem CurrentQuickItem
    {
        get { return currentQuickItem; }
    }

    [SerializeField] private QuickPaletteItem[] quickItems;

    [SerializeField] private UnityEvent _onOpen;
    [SerializeField] private UnityEvent _onClose;

    private QuickPaletteItem currentQuickItem;

    public void SetTabState( bool isOpen )
    {
        if( isOpen )
        {
            _onOpen.Invoke();
        }

        else
        {
            _onClose.Invoke();
        }
    }

    /// <summary>
    /// Every slot is switched off; triggerEvent decides whether the toggles raise their change
    /// events.
    /// </summary>
    public void SelectQuickItemToggles( bool state, bool triggerEvent )
    {
        for( int i = 0; i < quickItems.Length; i++ )
        {
            quickItems[i].Toggle.SetIsOn( false , triggerEvent );
        }
    }

    public void SetCurrentQuickItem( QuickPaletteItem _quickItem )
    {
        currentQuickItem = _quickItem;
    }

    /// <summary>
    /// Filling stops at the shorter of the two lengths; with 12 entries and 8 slots, only the first
    /// 8 entries are shown. Null entries, missing slots and non-voxel entries leave that slot as it
    /// was.
    /// </summary>
    public void SetQuickItems( List<BuildToolItemMetadata> metaList )
    {
        for( int i = 0; i < metaList.Count; i++ )
        {
            if(quickItems.Length <= i )
            {
                break;
            }

            if( quickItems[i] == null || metaList[i] == null) continue;
            if(( metaList[i] as VoxelMetadata ) == null )
            {
                Debug.LogError( "Build tool item is invalid; <" + metaList[i].label + ">" );
                continue;
            }

            quickItems[i].SetBlockPreview( metaList[i] );
        }
    }

    public void SetQuickItems(VoxelMetadata[] metaList)
    {
        for (int i = 0; i < metaList.Length; i++)
        {
            if (quickItems.Length <= i)
            {
                break;
            }

            if (quickItems[i] == null || metaList[i] == null)
            {
                continue;
            }

            quickItems[i].SetBlockPreview(metaList[i]);
        }
    }

    /// <summary>
    /// Empty slots are skipped, so the list is compacted: slots holding A, nothing and B give ["A",
    /// "B"], and reloading puts B in the second slot.
    /// </summary>
    public List<string> GetAllQuickItemData()
    {
        var dataList = new List<string>();
        for( int i = 0; i < quickItems.Length; i++ )
        {
            if( quickItems[i] == null ) continue;
            var meta = quickItems[i].itemMeta;
            if( meta == null ) continue;

            dataList.Add( meta.FriendlyId );
        }

        return dataList;
    }

    public void SetBlockPreview( BuildToolItemMetadata _meta )
    {
        currentQuickItem.SetBlockPreview( _meta );
    }

    /// <summary>
    /// Does nothing if the item is already in a slot; otherwise it fills the first empty slot,
    /// makes its toggle the only one on and runs its selection logic directly. If no slot is empty,
    /// nothing changes.
    /// </summary>
    public void TrySetBlockPreviewForEmpty( BuildToolItemMetadata _meta )
    {
        if (_meta == null)
        {
            return;
        }

        for (int i = 0; i < quickItems.Length; i++)
        {
            if (quickItems[i].itemMeta == _meta)
            {
                return;
            }
        }

        for (int i = 0; i < quickItems.Length; i++)
        {
            var quickItem = quickItems[i];
            if (quickItem.isEmpty)
            {
                quickItem.SetBlockPreview(_meta);
                for( int j = 0; j < quickItems.Length; j++ )
                {
                    quickItems[j].Toggle.isOn = (i == j);
                }

                quickItem.UE_OnValueChanged(true);

                return;
            }
        }
    }

    public void SetBlockMat( Material _mat )
    {
        currentQuickItem.BuildPaletteItem.SetBlockMat( _mat );
    }

    public void RefreshQuantities()
    {
        for( int i = 0; i < quickItems.Length; i++ )
        {
            quickItems[i].RefreshQty();
        }
    }

    /// <summary>
    /// An empty palette writes nothing, so the last non-empty save stays in PlayerPrefs.
    /// </summary>
    public void SaveQuickPalette()
    {
        var stringList = GetAllQuickItemData();
        if( stringList.Count > 0 ) PlayerPrefsX.SetStringArray( QuickPaletteKey, stringList.ToArray() );
    }

    /// <summary>
    /// The palette type is prefixed, so each type keeps its own saved row.
    /// </summary>
    public string QuickPaletteKey
    {
        get { return SingleMonoBehaviour<BuildPaletteController>.instance.BuildPaletteType + "QuickPaletteKey"; }
    }

    public bool SetDefaultPalette( BlockDefaultPalette defaultPalette )
    {
        if( PlayerPrefs.HasKey( QuickPaletteKey ) )
        {
            // The saved list is used only when it is non-empty and every id resolved to metadata;
            // otherwise control falls through to the default palette.
            var quickItems = VoxelMetadataCollection.GetItems( PlayerPrefsX.GetStringArray( QuickPaletteKey ) );
            bool containsNull = quickItems.Any( x => x == null );

            if( quickItems.Length != 0 && !containsNull )
            {
                SingleMonoBehaviour<BuildPaletteController>.instance.SetPaletteSequence(quickItems[0]);
                SetQuickItems(quickItems);
                SelectQuickItemByIndex(0);
                return true;
            }
        }

        if( defaultPalette == null ) return false;

        if( PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget( NUXTarget.BuildSaveAssociation ) ) SetQuickItems( defaultPalette.metadataList );
        else
        {
            var list = new List<BuildToolItemMetadata>();
            // Before that tutorial target is complete, only the entry at index 3 is offered, so
            // the default list needs at least four entries.
            list.Add( defaultPalette.metadataList[3] );
            SetQuickItems( list );
        }

        SelectQuickItemByIndex( 0 );
        return true;
    }

    public void SelectQuickItemByIndex(int index)
    {
        if (index < quickItems.Length && quickItems[index] && quickItems[index].Toggle)
        {
            // Setting false and then true forces onValueChanged even when the toggle was already
            // on, so selection runs again.
            quickItems[index].Toggle.isOn = false;
            quickItems[index].Toggle.isOn = true;
        }
    }

    public void Cleanup()
    {
        for (int i = 0; i < quickItems.Length; i++)
        {
            quickItems[i].Toggle.isOn = false;
            quickItems[i].ClearBlockPreview();
        }

        // After clearing, the first slot becomes current again, as at Start.
        SetCurrentQuickItem(quickItems[0]);
    }

    public void ToggleOnCurrentQuickItem()
    {
        currentQuickItem.Toggle.isOn = true;
    }

    void Start()
    {
        currentQuickItem = quickItems[0];
    }
}
