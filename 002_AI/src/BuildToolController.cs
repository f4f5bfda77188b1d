/*
 * Drives the radial build palette menu. After login and block loading, a coroutine collects the
 * child palettes, sets up their items and drops the empty ones. Each frame in construction state,
 * the wand key or the palette-open flag switches the menu on, and releasing both switches it off.
 * While the menu is on, the scroll wheel, the arrow keys, Tab and Backspace cycle through
 * palettes. Switching goes through the currentPalette and previousMenu setters, which close the
 * palette being left, and Open then shows the new one.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

//Build tool palettes are collected from the palettes object once blocks are loaded
//They appear as a radial menu
public class BuildToolController : SingleMonoBehaviour<BuildToolController>
{
  public Color blockSelectionColor = new Color(0.53125f, 0.77734375f, 0.20703125f, 0.796875f);

  public BuildToolPrefabs prefabs;
  public BuildToolComponents components;

  public float sliceFillAlpha = 0.125f;
  public float sliceFillSelectAlpha = 0.5f;

  [HideInInspector] public BuildToolActionUndo undoAction;
  [HideInInspector] public BuildToolActionRedo redoAction;
  [HideInInspector] public BuildToolActionCopy copyAction;
  [HideInInspector] public BuildToolActionMove moveAction;
  [HideInInspector] public BuildToolActionClear clearAction;
  [HideInInspector] public BuildToolActionRotate rotateAction;

  /// <summary>
  /// Handle of the running palette build, which another coroutine can yield on to wait for it.
  /// </summary>
  public Coroutine BuildingPalettes => buildingPalettes;
  public BuildPalette currentPalette
  {
    get => m_currentPalette;
    set
    {
      // Every change remembers the old palette as previousMenu, and that setter closes it. Setting
      // the current palette again (as a rebuild does) is no change, so it is not remembered.
      if (m_currentPalette == value) return;
      previousMenu = m_currentPalette;
      m_currentPalette = value;
    }
  }
  public bool isOn => m_isOn;
  public BuildPalette previousMenu
  {
    get => m_previousMenu;
    set
    {
      if (m_previousMenu == value) return;
      if (value != null) value.Close();
      m_previousMenu = value;
    }
  }

  public Color publicSliceColor;
  public Color makerSliceColor;
  public Color adminSliceColor;

  private Coroutine buildingPalettes;
  private BuildPalette m_currentPalette;
  private bool m_isOn;
  private BuildPalette m_previousMenu;
  [System.NonSerialized] public BuildPalette currentSubMenu;
  private List<BuildPalette> palettes;
  private int currentMenuIndex;
  private bool paletteIsOpen;

  public void SetPaletteOpen(bool isOpen)
  {
    paletteIsOpen = isOpen;
  }

  /// <summary>
  /// Needs the palettes built first. Selects the block of the first item in the current palette.
  /// </summary>
  public void SelectFirstBuildToolItem()
  {
    currentPalette.items[0].SelectBlock();
  }

  void Start()
  {
    InitPalettesList();
    m_isOn = false;
  }

  void Update()
  {
    if (!GameStateManager.isStateConstruction)
      return;

    // The menu stays on only while the wand key is held or paletteIsOpen is set. Clearing both
    // closes it on the next frame.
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
      // Scroll down, Right Arrow or Tab goes to the next palette; the opposite inputs go back.
      if(Input.GetAxis("Mouse ScrollWheel") < 0f || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Tab))
      {
        OpenNextMenu();
      }
      else if (Input.GetAxis("Mouse ScrollWheel") > 0f || Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.Backspace))
      {
        OpenPrecedingMenu();
      }
    }

    // Undo and redo shortcuts are checked every frame in construction state, even while the menu
    // is off.
    CheckKeyboardCommands();
    
  }

  public void CheckKeyboardCommands()
  {
    // Requires undoAction and redoAction to be assigned.
    if (InputHelper.BuildToolUndo())
      undoAction.OnPointerUp();
    if (InputHelper.BuildToolRedo())
      redoAction.OnPointerUp();
  }

  void InitPalettesList()
  {
    buildingPalettes = StartCoroutine(BuildPalettes());
  }

  /// <summary>
  /// Waits frame by frame for login with the scene loaded, then for the blocks, and yields once per
  /// palette while setting up items, so the work is spread over several frames.
  /// </summary>
  private IEnumerator BuildPalettes()
  {
    while (!LoginManager.isLoggedInAndIsSceneLoaded)
    {
      yield return null;
    }
    while (!SaveLoadManager.instance.AreBlocksLoaded())
    {
      yield return null;
    }
    if (palettes == null) palettes = new List<BuildPalette>();
    else palettes.Clear();
    // The true argument includes inactive palettes. Non-empty ones are hidden until chosen.
    palettes.AddRange(components.palettes.GetComponentsInChildren<BuildPalette>(true));
    List<BuildPalette> toRemove = new List<BuildPalette>();
    foreach (BuildPalette palette in palettes)
    {
      palette.SetUpItems();

      if (palette.items.Count > 0)
        palette.gameObject.SetActive(false);
      else
        toRemove.Add(palette);

      yield return null;
    }
    //Remove empty palettes outside the loop
    foreach (BuildPalette palette in toRemove)
    {
      // Removing from a List inside its own foreach throws, which is why empty palettes are
      // gathered in a second list first.
      palettes.Remove(palette);
      palette.gameObject.SetActive(false);
    }

    // The first non-empty palette becomes current, matching currentMenuIndex 0.
    currentPalette = palettes[0];
  }

  private void SetUpItemVariations()
  {
  }

  /// <summary>
  /// Has no guard for being already on, so every call resets the selection phase and rotate mode
  /// and reapplies visibility; palette cycling depends on this.
  /// </summary>
  public void Open()
  {
    m_isOn = true;
    SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseMenu();
    ConstructionManager.isInRotateMode = false;

    UpdateMenuVisibility();
  }

  /// <summary>
  /// Waits one frame before opening and must be run with StartCoroutine.
  /// </summary>
  public IEnumerator OpenDelayed()
  {
    yield return null;
    Open();
  }

  public void Close()
  {
    // Repeated closes do nothing, and the touch-pad menu is cleared only when the menu was on.
    if (!m_isOn)
      return;

    SingleMonoBehaviour<UIManager>.instance.rightTouchPadInput.SetMenu(null);

    m_isOn = false;

    UpdateMenuVisibility();
  }

  public void Toggle(bool on)
  {
    if (on)
      Open();
    else
      Close();
  }

  /// <summary>
  /// currentPalette is null until the palettes are built, so until then only the hub and arrows
  /// follow isOn.
  /// </summary>
  private void UpdateMenuVisibility()
  {
    if (currentPalette != null)
    {
      currentPalette.Toggle(isOn);
    }

    components.hub.gameObject.SetActive(isOn);
    components.arrows.SetActive(isOn);
  }

  /// <summary>
  /// Routes the touch pad to the submenu's radial and disables the palette's; ActivateCurrentMenu
  /// reverses this. Both need currentSubMenu to be set.
  /// </summary>
  public void ActivateSubMenu()
  {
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
    // Wraps around: with 3 palettes, index 2 goes to 0, and OpenPrecedingMenu takes 0 to 2.
    if (currentMenuIndex == palettes.Count - 1)
      currentMenuIndex = 0;
    else
      currentMenuIndex++;

    currentPalette = palettes[currentMenuIndex];
    DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget("controllerSwipe", this.transform.position);
    Open();
  }

  public void OpenPrecedingMenu()
  {
    if (currentMenuIndex == 0)
      currentMenuIndex = palettes.Count - 1;
    else
      currentMenuIndex--;

    currentPalette = palettes[currentMenuIndex];
    DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget("controllerSwipe", this.transform.position);
    Open();
  }

  /// <summary>
  /// Clears every palette and rebuilds them through a new coroutine. The current palette stays set
  /// until the rebuild assigns palettes[0].
  /// </summary>
  public void Refresh()
  {
    currentMenuIndex = 0;
    foreach (BuildPalette palette in palettes)
    {
      palette.Clear();
    }
    InitPalettesList();
  }

  /// <summary>
  /// The writes go through the mobile description's setters, which update the shown text at once.
  /// </summary>
  public void ClearItemDescription()
  {
    BuildToolDescriptionText description = components.description;
    description.supertext = "";
    description.label = "";
    description.description = "";
  }
}
