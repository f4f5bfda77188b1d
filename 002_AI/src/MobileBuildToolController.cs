/*
 * Builds one radial palette menu per entry in the palette collection, drops palettes that end up
 * with no items, and shows or hides the current palette while the game is in construction state.
 * Update opens the menu when the wand key goes down or the on-screen palette toggle reports open,
 * and closes it once neither holds; while open, scroll, arrow keys, Tab and Backspace cycle
 * through the palettes. Assigning currentPalette moves the old palette into previousMenu, whose
 * setter closes it, so a switch hides the old palette before Open shows the new one. TouchPalettes
 * must have run before the cycling methods, which index the palettes list.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class MobileBuildToolController : SingleMonoBehaviour<MobileBuildToolController>
{
    public BuildToolPaletteCollection paletteCollection;
    public MobileBuildPalette buildLayoutPrefab;

    public BuildToolPrefabs prefabs;
    public BuildToolComponents components;

    [HideInInspector]
    public BuildToolActionUndo undoAction;
    [HideInInspector]
    public BuildToolActionRedo redoAction;
    [HideInInspector]
    public BuildToolActionCopy copyAction;
    [HideInInspector]
    public BuildToolActionMove moveAction;
    [HideInInspector]
    public BuildToolActionClear clearAction;
    [HideInInspector]
    public BuildToolActionRotate rotateAction;

    public Color publicSliceColor;
    public Color makerSliceColor;
    public Color adminSliceColor;
    public Color blockSelectionColor = new Color(0.53125f, 0.77734375f, 0.20703125f, 0.796875f);
    public float sliceFillAlpha = 0.125f;
    public float sliceFillSelectAlpha = 0.5f;

    Coroutine buildingPalettes;
    public Coroutine BuildingPalettes => buildingPalettes;

    MobileBuildPalette m_currentPalette;
    /// <summary>
    /// Each assignment also closes the outgoing palette through the previousMenu setter, so
    /// switching from palette A to B closes A before UpdateMenuVisibility toggles B on.
    /// </summary>
    public MobileBuildPalette currentPalette { get => m_currentPalette; set { previousMenu = m_currentPalette; m_currentPalette = value; } }

    bool isOn;
    public bool IsOn => isOn;

    MobileBuildPalette m_previousMenu;

    public MobileBuildPalette previousMenu
    {
        get => m_previousMenu;
        set
        {
            // Assigning the same palette again is a no-op, so it is not closed twice; assigning
            // null only clears the field.
            if (m_previousMenu == value) return;
            if (value != null) value.Close();
            m_previousMenu = value;
        }
    }

    [System.NonSerialized]
    public MobileBuildPalette currentSubMenu;
    List<MobileBuildPalette> palettes;
    /// <summary>
    /// Position of currentPalette within palettes, used by the wrap-around cycling; Refresh resets
    /// it to 0 to match the palettes[0] that TouchPalettes selects.
    /// </summary>
    int currentMenuIndex;

    /// <summary>
    /// Set from MobilePaletteToggle; while true, Update keeps the menu open even when the wand key
    /// is not held.
    /// </summary>
    bool paletteIsOpen = false;
    public void SetPaletteOpen(bool isOpen) { paletteIsOpen = isOpen; }

    public void SelectFirstBuildToolItem()
    {
        // Relies on the current palette having at least one item, which TouchPalettes ensures by
        // dropping empty palettes.
        m_currentPalette.items[0].SelectBlock();
    }

    protected override void Awake()
    {
        base.Awake();
        // The object starts inactive, so Start and Update run only after something activates it.
        gameObject.SetActive(false);
    }

    void Start()
    {
        UGen.SetUiCameraToCanvas(gameObject);
        isOn = false;
        UpdateMenuVisibility();
    }

    void Update()
    {
        if (!GameStateManager.isStateConstruction) return;

        // Opening needs the key-down edge, but staying open only needs the key held or the palette
        // flag, so releasing both closes the menu on the next frame.
        if (!isOn && (UGen.GetWandKeyDown() || paletteIsOpen))
        {
            MasterAudio.PlaySoundAndForget("click");
            Open();
        }
        else if (isOn && !UGen.GetWandKey() && !paletteIsOpen)
        {
            Close();
        }

        if (isOn)
        {
            // Scrolling down or pressing Right/Tab moves forward; the else-if means at most one
            // step per frame.
            if (Input.GetAxis("Mouse ScrollWheel") < 0 || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Tab))
            {
                OpenNextMenu();
            }
            else if (Input.GetAxis("Mouse ScrollWheel") > 0 || Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.Backspace))
            {
                OpenPrecedingMenu();
            }
        }

        // Runs every construction frame, whether or not the menu is open.
        CheckKeyboardCommands();
    }

    public void CheckKeyboardCommands()
    {
        if (InputHelper.BuildToolUndo())
        {
            // Goes through the action's pointer-up handler, so keyboard and on-screen buttons take
            // the same path.
            undoAction.OnPointerUp();
        }
        if (InputHelper.BuildToolRedo())
        {
            redoAction.OnPointerUp();
        }
    }

    public void TouchPalettes()
    {
        // Runs only once; Refresh sets palettes to null to force a rebuild.
        if (palettes != null) return;

        palettes = new List<MobileBuildPalette>();
        foreach (BuildToolPalette paletteInfo in paletteCollection.buildPalettes)
        {
            var menu = Instantiate(buildLayoutPrefab);
            // Passing false keeps the prefab's local layout instead of preserving its world
            // position under the new parent.
            menu.transform.SetParent(components.palettes.transform, false);
            menu.name = paletteInfo.name;
            menu.paletteInfo = paletteInfo;
            menu.Init();
            palettes.Add(menu);
        }

        // Empty palettes are collected first because removing from palettes inside the foreach
        // would throw an InvalidOperationException.
        var needsToBeRemoved = new List<MobileBuildPalette>();
        foreach (var palette in palettes)
        {
            palette.SetUpItems();
            if (palette.items.Count > 0)
            {
                palette.gameObject.SetActive(false);
            }
            else
            {
                needsToBeRemoved.Add(palette);
            }
        }

        foreach (var palette in needsToBeRemoved)
        {
            palettes.Remove(palette);
            palette.gameObject.SetActive(false);
        }

        // Needs at least one palette with items, or this index throws.
        currentPalette = palettes[0];
    }

    void SetUpItemVariations()
    {
    }

    public void Open()
    {
        isOn = true;
        // Switches selection to the menu phase and leaves rotate mode each time the menu opens,
        // including on every palette switch.
        SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseMenu();
        ConstructionManager.isInRotateMode = false;
        UpdateMenuVisibility();
    }

    public IEnumerator OpenDelayed()
    {
        // Waits one frame before opening.
        yield return null;
        Open();
    }

    public void Close()
    {
        // Only Close has this guard; Open reruns its phase and visibility changes even when
        // already on.
        if (!isOn) return;
        isOn = false;
        UpdateMenuVisibility();
    }

    public void Toggle(bool on)
    {
        if (on == true)
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    void UpdateMenuVisibility()
    {
        if (currentPalette != null) currentPalette.Toggle(isOn);


        // Without a CanvasGroup, the hub falls back to being activated or deactivated as a whole
        // object.
        if (components.hub.canvasGroup != null)
        {
            if (isOn)
            {
                CanvasHider.Activate(components.hub.canvasGroup);
            }
            else
            {
                CanvasHider.Deactivate(components.hub.canvasGroup);
            }
        }
        else
        {
            components.hub.gameObject.SetActive(isOn);
        }

        components.arrows.SetActive(isOn);
        // Construction controls are shown only while the menu is hidden.
        MobileConstructionController.instance?.ToggleControls(!isOn);
    }

    public void ActivateSubMenu()
    {
        // Gives the submenu the touchpad input and disables the parent radial menu;
        // ActivateCurrentMenu reverses all three steps, and both need currentSubMenu set.
        SingleMonoBehaviour<UIManager>.instance.rightTouchPadInput.SetMenu(currentSubMenu.radialMenu);
        currentSubMenu.gameObject.SetActive(true);
        currentPalette.radialMenu.SetEnabled(false);
    }

    public void ActivateCurrentMenu()
    {
        SingleMonoBehaviour<UIManager>.instance.rightTouchPadInput.SetMenu(currentPalette.radialMenu);
        currentSubMenu.gameObject.SetActive(false);
        currentPalette.radialMenu.SetEnabled(true);
    }

    public void OpenNextMenu()
    {
        // Wraps forward, e.g. with 3 palettes index 2 goes to 0.
        if (currentMenuIndex == (palettes.Count - 1))
        {
            currentMenuIndex = 0;
        }
        else
        {
            currentMenuIndex++;
        }
        currentPalette = palettes[currentMenuIndex];
        MasterAudio.PlaySound3DAtVector3AndForget("controllerSwipe", transform.position);
        // Open reruns UpdateMenuVisibility, which toggles the newly assigned palette on.
        Open();
    }

    public void OpenPrecedingMenu()
    {
        // Wraps backward, e.g. with 3 palettes index 0 goes to 2.
        if (currentMenuIndex == 0)
        {
            currentMenuIndex = palettes.Count - 1;
        }
        else
        {
            currentMenuIndex--;
        }
        currentPalette = palettes[currentMenuIndex];
        MasterAudio.PlaySound3DAtVector3AndForget("controllerSwipe", transform.position);
        Open();
    }

    private void OnEnable()
    {
        // Clears the palette-open flag and the UI toggle on enable, so Update does not reopen the
        // menu from a leftover flag.
        SetPaletteOpen(false); 
        MobilePaletteToggle.instance?.ForceToggle(false);
        ConstructionManager.SetJustDismissedPalette(true);
    }

    public void Refresh()
    {
        currentMenuIndex = 0;
        if (palettes != null)
        {
            // Each old palette is cleared before the list is dropped and rebuilt.
            foreach (var palette in palettes)
            {
                palette.Clear();
            }
            palettes = null;
        }
        TouchPalettes();
    }

    public void ClearItemDescription()
    {
        var desc = components.description;
        // Unity's bool conversion is false for a missing or destroyed component, so the labels are
        // only reset when it exists.
        if (desc)
        {
            desc.supertext = "";
            desc.label = "";
            desc.description = "";
        }
    }
}
