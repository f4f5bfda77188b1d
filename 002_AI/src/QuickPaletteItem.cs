/*
 * A single quick-palette slot. Its Toggle and BuildPaletteItem are fetched from the same
 * GameObject on each access. SetBlockPreview stores the voxel metadata, creates a preview through
 * it and refreshes the count badge. RefreshQty compares the item's allowed quantity with the
 * counts reported by ConstructionManager to decide which indicators show. UE_OnValueChanged makes
 * this slot the only one on and the palette's current item. It then either opens the full build
 * palette or selects the item's voxel type for painting.
 */
using UnityEngine;
using UnityEngine.UI;
using EvviNex;
using TMPro;
using UnityEngine.Events;

[RequireComponent( typeof( BuildPaletteItem ) )]
[RequireComponent( typeof( Toggle ) )]
public class QuickPaletteItem : MonoBehaviour
{
    public BuildPaletteItem BuildPaletteItem
    {
        get { return GetComponent<BuildPaletteItem>(); }
    }

    public Toggle Toggle
    {
        get { return GetComponent<Toggle>(); }
    }

    public bool isEmpty
    {
        get { return itemMeta == null; }
    }

    [SerializeField] private TextMeshProUGUI countLabel;
    [SerializeField] private Color _availableLabelColor = Color.white;
    [SerializeField] private Color _unavailableLabelColor = Color.red;
    [SerializeField] private GameObject maxLimit;
    [SerializeField] private UnityEvent _onTryPlaceEmpty;
    [SerializeField] private GameObject _unavailableFader;
    public VoxelMetadata itemMeta;

    private GameObject previewBlock;

    void Awake()
    {
        maxLimit.SetActive(false);
    }

    /// <summary>
    /// Clearing first destroys the old preview before a new one is created; the cast throws if the
    /// metadata is not a VoxelMetadata.
    /// </summary>
    public void SetBlockPreview( BuildToolItemMetadata _meta )
    {
        ClearBlockPreview();

        itemMeta = (VoxelMetadata)_meta;
        previewBlock = _meta.Create(BuildPaletteItem);
        RefreshQty();


        // The preview's Animator, if any, is disabled, so it stays still in the slot.
        var anim = previewBlock.GetComponentInChildren<Animator>();
        if( anim != null ) anim.enabled = false;
    }

    public void ClearBlockPreview()
    {
        // DestroyImmediate removes the old preview at once, so it is gone before a replacement is
        // built in the same frame.
        if( previewBlock != null ) DestroyImmediate( previewBlock );

        BuildPaletteItem.SetVoxelMetadata(null);
        itemMeta = null;

        countLabel.gameObject.SetActive( false );
    }

    /// <summary>
    /// All indicators are reset first, so an empty slot or one with a negative maxQty ends with
    /// everything hidden, except gizmo blocks in the gizmo palette, which go on to be counted.
    /// </summary>
    public void RefreshQty()
    {
        countLabel.color = _availableLabelColor;
        _unavailableFader.SetActive(false);
        maxLimit.SetActive( false );
        countLabel.gameObject.SetActive( false );
        if( itemMeta == null ) return;
        bool isGizmo = SingleMonoBehaviour<BuildPaletteController>.instance.BuildPaletteType == BuildPaletteController.PaletteType.Gizmo;
        if(!(isGizmo && itemMeta.IsGizmoBlock))
        {
            if (itemMeta.maxQty < 0) return;
        }


        countLabel.gameObject.SetActive( true );

        int currentSceneQty = ConstructionManager.GetUnsavedVoxelCount( itemMeta.voxelType);
        int dbQty = ConstructionManager.GetVoxelCount( itemMeta.VoxelCategories );

        // Example: quantity 10 with 3 unsaved in the scene leaves 7; maxQty 5 with 5 counted
        // leaves 0. The item is then used up, and with maxQty above 0 the number is hidden, the
        // max-limit marker and fader show, and the label turns the unavailable colour.
        int quantityLeft = itemMeta.quantity - currentSceneQty;
        int categoryLeft = itemMeta.maxQty - dbQty;

        // A remainder of zero or less counts as used up.
        bool hideCountNumber = quantityLeft <= 0 || categoryLeft <= 0;
        bool showMaxLimit = itemMeta.maxQty > 0 || itemMeta.IsGizmoBlock;
        bool isOverCategoryMax = showMaxLimit && ( categoryLeft <= 0 );

        countLabel.text = string.Format( "{0}", quantityLeft);
        countLabel.gameObject.SetActive( showMaxLimit && !isOverCategoryMax );
        maxLimit.SetActive( showMaxLimit && isOverCategoryMax );

        _unavailableFader.SetActive(hideCountNumber);
        countLabel.color = (hideCountNumber) ? _unavailableLabelColor : _availableLabelColor;

        // If the selected slot just ran out, _onTryPlaceEmpty is raised.
        if (Toggle.isOn && hideCountNumber)
        {
            _onTryPlaceEmpty.Invoke();
        }

    }

    public void UE_OnValueChanged( bool isOn )
    {
        // Turning a toggle off does nothing here.
        if( isOn )
        {
            // Toggles are switched without events so this handler does not re-enter itself.
            SingleMonoBehaviour<QuickPalette>.instance.SelectQuickItemToggles( false, false );
            Toggle.SetIsOn( true, false );
            SingleMonoBehaviour<QuickPalette>.instance.SetCurrentQuickItem( this );

            // With no voxel metadata, or when the slot is faded and the build palette is not
            // active, the full palette is opened instead of selecting anything; && binds before
            // ||.
            if (BuildPaletteItem.VoxelMetaData == null || _unavailableFader.activeSelf && !BuildPaletteController.isActive )
            {
                SingleMonoBehaviour<BuildPaletteController>.instance?.ShowPalette(true);
                UGen.GALogEventWithCondition("GizmoOpenPalette", SaveLoadManager.isLevelGizmo, AnalyticsEventFlags.None);
                UGen.GALogEventWithCondition("D0GizmoOpenPalette", SaveLoadManager.isLevelGizmo && LoginManager.IsD0, AnalyticsEventFlags.None);

                if (!PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.BuildSaveAssociation)) UGen.GALogTutEvent("GizmoTutOpenPalette");

                PlayerPrefs.SetInt(BuildPaletteController.ShowPaletteFingerTut, 1);

                return;
            }

            if (!PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.BuildSaveAssociation) && BuildPaletteItem.VoxelMetaData.voxelType != VoxelType.gizmoGunMount) UGen.GALogTutEvent("GizmoTutQuickPalette");

            ConstructionManager.SelectConstructionPrefab(BuildPaletteItem.VoxelMetaData.voxelType);
            ConstructionManager.SetPaintState();
            SingleMonoBehaviour<MobileConstructionController>.instance.SetToggle(0);
        }
    }
}
