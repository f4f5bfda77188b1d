using Sirenix.OdinInspector;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class GadgetScreenshotElement : MonoBehaviour {
    #region Tooltip Copy/Paste
    [SerializeField, DisplayAsString, HideLabel] string label = "Copy, Paste, OR Reset\nPosition, Rotation, & Scale\nOnly when previewing.";
    #endregion

    #region Variables
    // Copy/Paste
    CopyPasteTransform copyPasteTransform;
    CopyPasteTransform copyPasteMenuTransform;

    // Values
    [HideInInspector]
    public GadgetItemData gadgetItemData;

    // Toggles
    [HideInInspector]
    public bool ShowInScene = true;
    bool isInitialized;

    #endregion

    #region Transform
    [SerializeField, HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Pos", LabelWidth = 75, PaddingRight = 4)]
    Vector3 Position = Vector3.zero;
    void CopyValue<T>(ref T value) { }
    void PasteValue<T>(ref T value) { }
    void ResetValue<T>(ref T value, T defaultValue = default) { value = defaultValue; }

    [SerializeField, HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Rot", LabelWidth = 75, PaddingRight = 4)]
    Vector3 Rotation = Vector3.zero;

    [SerializeField, HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Sca", LabelWidth = 75, PaddingRight = 4)]
    float Scale = 1;

    [PropertySpace(4), HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PRS", LabelWidth = 75, PaddingRight = 4), LabelText("Positon, Rotation, & Scale"), HideLabel, DisplayAsString(false)]
    public string CopyPasteValues = "Positon, Rotation, & Scale";

    // Position - Shown (HideIf => Show)
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Pos", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("Pos/Value")]
    [LabelText("Copy")]
    void CopyPosition() { CopyValue<Vector3>(ref Position); }
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Pos", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("Pos/Value")]
    [LabelText("Paste")]
    void PastePosition() { PasteValue<Vector3>(ref Position); }
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Pos", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("Pos/Value")]
    [LabelText("Reset")]
    void ResetPosition() { ResetValue<Vector3>(ref Position); }

    // Rotation - Shown (HideIf => Show)
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Rot", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("Rot/Value")]
    [LabelText("Copy")]
    void CopyRotation() { CopyValue<Vector3>(ref Rotation); }
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Rot", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("Rot/Value")]
    [LabelText("Paste")]
    void PasteRotation() { PasteValue<Vector3>(ref Rotation); }
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Rot", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("Rot/Value")]
    [LabelText("Reset")]
    void ResetRotation() { ResetValue<Vector3>(ref Rotation); }

    // Scale - Shown (HideIf => Show)
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Sca", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("Sca/Value")]
    [LabelText("Copy")]
    void CopyScale() { CopyValue<float>(ref Scale); }
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Sca", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("Sca/Value")]
    [LabelText("Paste")]
    void PasteScale() { PasteValue<float>(ref Scale); }
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("Sca", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("Sca/Value")]
    [LabelText("Reset")]
    void ReseScale() { ResetValue<float>(ref Scale, 1f); }

    // PRS - Shown (HideIf => Show) 
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PRS", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("PRS/Value")]
    [LabelText("Copy")]
    void CopyAllValues() {
        // Copy values in CopyPasteTransform type.
        copyPasteTransform = new CopyPasteTransform(Position, Rotation, Scale);
        CopyValue<CopyPasteTransform>(ref copyPasteTransform);
    }
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PRS", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("PRS/Value")]
    [LabelText("Paste")]
    void PasteAllValues() {
        // If copy is in clipboard.
        copyPasteTransform = null;
        PasteValue<CopyPasteTransform>(ref copyPasteTransform);
        if (copyPasteTransform != null) {
            // Set these values.
            Position = copyPasteTransform.Position;
            Rotation = copyPasteTransform.Rotation;
            Scale = copyPasteTransform.Scale;
        }
    }
    [HideIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PRS", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("PRS/Value")]
    [LabelText("Reset")]
    void ResetAllValues() {
        copyPasteTransform = null;
        Position = Vector3.zero;
        Rotation = Vector3.zero;
        Scale = 1;
    }
    #endregion

    #region Transform - Reset
    public void ResetTransform() { ResetAllValues(); }
    #endregion

    #region Transform - Menu
    [PropertySpace, SerializeField, ShowIf(nameof(IsGadgetMenuActive)), LabelText("M. Position"), HorizontalGroup("PosMenu", LabelWidth = 75, PaddingRight = 4)]
    Vector3 MenuPosition = Vector3.zero;
    [SerializeField, ShowIf(nameof(IsGadgetMenuActive)), LabelText("M. Rotation"), HorizontalGroup("RotMenu", LabelWidth = 75, PaddingRight = 4)]
    Vector3 MenuRotation = Vector3.zero;
    [SerializeField, ShowIf(nameof(IsGadgetMenuActive)), LabelText("M. Scale"), HorizontalGroup("ScaMenu", LabelWidth = 75, PaddingRight = 4)]
    float MenuScale = 1;
    [PropertySpace(4), ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PRSMenu", LabelWidth = 75, PaddingRight = 4), LabelText("Menu Positon, Rotation, & Scale"), HideLabel, DisplayAsString(false)]
    public string CopyPasteMenuValues = "Positon, Rotation, & Scale";

    // Position - Menu - Shown (ShowIf => Show)
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PosMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("PosMenu/Value")]
    [LabelText("Copy")]
    void CopyMenuPosition() { CopyValue<Vector3>(ref MenuPosition); }
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PosMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("PosMenu/Value")]
    [LabelText("Paste")]
    void PasteMenuPosition() { PasteValue<Vector3>(ref MenuPosition); }
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PosMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("PosMenu/Value")]
    [LabelText("Reset")]
    void ResetMenuPosition() { ResetValue<Vector3>(ref MenuPosition); }

    // Rotation - Menu - Shown (ShowIf => Show)
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("RotMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("RotMenu/Value")]
    [LabelText("Copy")]
    void CopyMenuRotation() { CopyValue<Vector3>(ref MenuRotation); }
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("RotMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("RotMenu/Value")]
    [LabelText("Paste")]
    void PasteMenuRotation() { PasteValue<Vector3>(ref MenuRotation); }
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("RotMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("RotMenu/Value")]
    [LabelText("Reset")]
    void ResetMenuRotation() { ResetValue<Vector3>(ref MenuRotation); }

    // Scale - Menu - Shown (ShowIf => Show)
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("ScaMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("ScaMenu/Value")]
    [LabelText("Copy")]
    void CopyMenuScale() { CopyValue<float>(ref MenuScale); }
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("ScaMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("ScaMenu/Value")]
    [LabelText("Paste")]
    void PasteMenuScale() { PasteValue<float>(ref MenuScale); }
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("ScaMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("ScaMenu/Value")]
    [LabelText("Reset")]
    void ResetMenuScale() { ResetValue<float>(ref MenuScale, 1f); }

    // PRS - Menu - Shown (ShowIf => Show)
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PRSMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("PRSMenu/Value")]
    [LabelText("Copy")]
    void CopyAllMenuValues() {
        // Copy values in CopyPasteTransform type.
        copyPasteMenuTransform = new CopyPasteTransform(MenuPosition, MenuRotation, MenuScale);
        CopyValue<CopyPasteTransform>(ref copyPasteMenuTransform);
    }
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PRSMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("PRSMenu/Value")]
    [LabelText("Paste")]
    void PasteAllMenuValues() {
        // If copy is in clipboard.
        copyPasteMenuTransform = null;
        PasteValue<CopyPasteTransform>(ref copyPasteMenuTransform);
        if (copyPasteMenuTransform != null) {
            // Set these values.
            MenuPosition = copyPasteMenuTransform.Position;
            MenuRotation = copyPasteMenuTransform.Rotation;
            MenuScale = copyPasteMenuTransform.Scale;
        }
    }
    [ShowIf(nameof(IsGadgetMenuActive)), HorizontalGroup("PRSMenu", 0, 0, 0, 0, MinWidth = 150, PaddingLeft = 4)]
    [ButtonGroup("PRSMenu/Value")]
    [LabelText("Reset")]
    void ResetAllMenuValues() {
        copyPasteMenuTransform = null;
        MenuPosition = Vector3.zero;
        MenuRotation = Vector3.zero;
        MenuScale = 1;
    }
    #endregion

    #region Transform - Menu - Reset
    public void ResetMenuTransform() { ResetAllMenuValues(); }
    #endregion

    #region Screenshot Name
    string screenshotLookupName = "";
    public string ScreenshotLookupName => screenshotLookupName;

    public string UpdateScreenshotLookupName(string prefix = "") {
        screenshotLookupName = prefix + this.gadgetItemData.name.Replace("GadgetItemData", "");
        return screenshotLookupName;
    }
    #endregion

    #region Properties
    public bool isGadget => this.gameObject.name == gadgetItemData.name;
    public bool isProjectile => gadgetItemData.ProjectilePrefab != null && this.gameObject.name == gadgetItemData.ProjectilePrefab.name;

    public bool IsGadgetMenuActive => ScreenshotManager.EditorInstance.IsGadgetMenuActive;

    #endregion
}
