/*
 * Drives the base HUD's movement and camera controls. Its setters take integer settings values,
 * turn them into joystick and touch pad parameters, and write the raw value back to
 * SettingsManager. Every frame it checks whether the local player is driving with race controls
 * on. If so, it swaps the joystick background, locks the joystick's X axis and applies a fixed
 * race touch pad profile; otherwise it restores a copy of the touch pad's settings taken in Awake.
 * It also turns emote panel mode changes and play-context changes into inspector-wired
 * UnityEvents, and pauses NPC auto-speech while disabled.
 */
using EvviNex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

internal sealed class HUDBase : HUDBehaviour<HUDBase>
{
  [SerializeField]
  private HUDBase.Data _data = new HUDBase.Data();
  [SerializeField]
  private HUDBase.Components _components;
  [SerializeField]
  private HUDBase.Events _events;
  /// <summary>
  /// Copy of the touch pad's own configuration, filled in Awake, so the non-race profile can be
  /// restored after race mode has overwritten those properties.
  /// </summary>
  private HUDBase.TouchPadData _defaultTouchpadData;

  /// <summary>
  /// Fixed touch pad profile used while racing: the vertical axis reads Pitch and both movement
  /// ranges widen to 150.
  /// </summary>
  private HUDBase.TouchPadData _raceTouchpadData = new HUDBase.TouchPadData()
  {
    ySensitivity = 100f,
    verticalAxisName = "Pitch",
    xMaxMovementRange = 150f,
    yMaxMovementRange = 150f,
    controlType = TouchPad.ControlType.Input,
    controlsCameraRebound = true
  };

  [SerializeField]
  private Joystick defaultJoystick;
  [SerializeField]
  private TouchPad defaultTouchpad;

  protected override GameObject container => this._components.container;

  protected override void Awake()
  {
    base.Awake();
    // Awake runs before the first Update, so the touch pad's inspector values are copied before
    // UpdateGizmoControls starts overwriting them with one profile or the other each frame.
    _defaultTouchpadData = new TouchPadData(_components.touchPad);
  }

  private void OnEnable()
  {
    // Re-applies the saved camera settings each time the HUD is enabled; each setter also writes
    // the same value back to SettingsManager.
    SetCameraSensitivityX(SettingsManager.cameraXSensitivity);
    SetCameraSensitivityY(SettingsManager.cameraYSensitivity);
    SetCameraInertia(SettingsManager.cameraInertia);
    NPCManager.instance?.ResumeAutoSpeak();
  }

    private void OnDisable()
  {
    NPCManager.instance?.PauseAutoSpeak();
  }

  private void Update()
  {
    UpdateGizmoControls();
  }

  internal void SetEmotePanelState(
    EmotePanelState currentMode,
    EmotePanelState targetMode)
  {
    // Only four transitions raise events: Advanced to Compact, Compact to Hide, Compact to
    // Advanced and Hide to Compact. Any other pair, such as a same-state pair or Advanced to Hide,
    // does nothing.
    if (currentMode == EmotePanelState.Advanced && targetMode == EmotePanelState.Compact)
      this._events.onAdvancedToCompact.Invoke();
    else if (currentMode == EmotePanelState.Compact && targetMode == EmotePanelState.Hide)
      this._events.onCompactToHide.Invoke();
    else if (currentMode == EmotePanelState.Compact && targetMode == EmotePanelState.Advanced)
      this._events.onCompactToAdvanced.Invoke();
    else
    {
      if (currentMode != EmotePanelState.Hide || targetMode != EmotePanelState.Compact)
        return;
      this._events.onShowCompact.Invoke();
    }
  }

  internal override void RefreshForContext()
  {
    // deltaHideExtra holds the last result, so the reset event fires only on a change into a
    // non-social context. It starts false, so a first call made outside a social context fires
    // nothing.
    bool state = NetworkManager.isPreLobby || NetworkManager.isPersonalDaldatec || GameStateManager.IsCommonsOutpost;
    if (this._data.deltaHideExtra == state)
      return;
    this._data.deltaHideExtra = state;
    if (state == false)
    {
        this._events.onResetOnPlayContext.Invoke();
    }
  }

  internal override void Refresh()
  {
  }

  internal void RefreshJoystickManual()
  {
        OnscreenJoystick onscreenJoystick;
    // Only an OnscreenJoystick has the show and hide calls; any other joystick type makes this
    // method do nothing.
    if ((onscreenJoystick = this.defaultJoystick as OnscreenJoystick) == null)
      return;
    if (NUXManager.instance.target == NUXTarget.MovementAssociation)
      onscreenJoystick.ShowJoystickGroup();
    else
      onscreenJoystick.HideJoystick();
  }

  internal void SetVisible(bool value)
  {
    bool toggleControlsHud = SettingsManager.toggleControlsHUD;
    this.container.SetActive(value);
    if (NotificationManager.instance == null)
      return;
    bool notifications = SettingsManager.toggleNotifications;
    NotificationManager.instance?.ToggleNotifications(notifications);
  }

  internal void SetStickHide(bool isHidden)
  {
    // Hiding sets the joystick's CanvasGroup alpha off, and the choice is stored in
    // SettingsManager.
    CanvasHider.SetAlpha(this.defaultJoystick.GetComponent<CanvasGroup>(), !isHidden);
    SettingsManager.stickHide = isHidden;
  }

  internal void SetStickLinear(bool isLinear)
  {
    this.defaultJoystick.linearMovement = isLinear;
    SettingsManager.stickLinear = isLinear;
  }

  internal void SetStickSensitivityX(int amt)
  {
    // The setting is clamped to 0.5–10 before use, but the unclamped integer is what gets saved:
    // amt 0 applies 0.5 and stores 0.
    float sensitivity = Mathf.Clamp((float) amt, 0.5f, 10f);
    this.defaultJoystick.xSensitivity = sensitivity;
    SettingsManager.stickXSensitivity = amt;
  }

  internal void SetStickSensitivityY(int amt)
  {
    float sensitivity = Mathf.Clamp((float) amt, 0.5f, 10f);
    this.defaultJoystick.ySensitivity = sensitivity;
    SettingsManager.stickYSensitivity = amt;
  }

  internal void SetCameraSensitivityX(int amt)
  {
    // Linear mapping with no clamping: amt 0 gives 200 and amt 3 gives 800.
    float sensitivity = (float) (amt * 200 + 200);
    this.defaultTouchpad.Xsensitivity = sensitivity;
    SettingsManager.cameraXSensitivity = amt;
  }

  internal void SetCameraSensitivityY(int amt)
  {
    // amt 3 gives 300; amt 0 gives 0.
    float sensitivity = (float) (amt * 100);
    this.defaultTouchpad.Ysensitivity = sensitivity;
    SettingsManager.cameraYSensitivity = amt;
  }

  internal void SetCameraInertia(int amt)
  {
    // Each step adds 0.1 inertia, capped at 0.95: amt 5 gives 0.5 and amt 12 gives 0.95.
    float inertia = Mathf.Clamp(amt * 0.1f, 0.0f, 0.95f);
    this.defaultTouchpad.inertia = inertia;
    SettingsManager.cameraInertia = amt;
  }

  internal void UpdateGizmoControls()
  {
    if (PlayerCharacter.localInstance == null)
      return;
    bool useRaceControls = SettingsManager.useRaceControls;
    // Race mode needs both conditions; driving with race controls turned off keeps the default
    // layout.
    bool isRacing = PlayerCharacter.localInstance.isDriving && useRaceControls;
    // In race mode the joystick feeds only its vertical axis.
    this._components.joystick.m_UseX = !isRacing;
    this._components.joystickBackground.sprite = isRacing ? this._data.raceJoystickBackground : this._data.defaultJoystickBackground;
    // A profile is applied every frame in either branch, so any other change to these six touch
    // pad properties lasts only until the next Update.
    if (isRacing)
      this._raceTouchpadData.ApplyTo(this._components.touchPad);
    else
      this._defaultTouchpadData.ApplyTo(this._components.touchPad);
  }

  [System.Serializable]
  private class Components
  {
    [SerializeField]
    internal GameObject container;
    [SerializeField]
    internal Image joystickBackground;
    [SerializeField]
    internal TouchPad touchPad;
    [SerializeField]
    internal Joystick joystick;
  }

  [System.Serializable]
  private class Events
  {
    [SerializeField]
    internal UnityEvent onShowCompact;
    [SerializeField]
    internal UnityEvent onCompactToAdvanced;
    [SerializeField]
    internal UnityEvent onAdvancedToCompact;
    [SerializeField]
    internal UnityEvent onCompactToHide;
    [SerializeField]
    internal UnityEvent onResetOnPlayContext;
  }

  [System.Serializable]
  private class Data
  {
    [SerializeField]
    internal Sprite defaultJoystickBackground;
    [SerializeField]
    internal Sprite raceJoystickBackground;
    internal bool deltaHideExtra;
  }

  /// <summary>
  /// Holds the six touch pad properties that differ between default and race control. The copy
  /// constructor reads them from a touch pad, and ApplyTo writes them back.
  /// </summary>
  private class TouchPadData
  {
    internal float ySensitivity;
    internal string verticalAxisName;
    internal float xMaxMovementRange;
    internal float yMaxMovementRange;
    internal TouchPad.ControlType controlType;
    internal bool controlsCameraRebound;

    public TouchPadData()
    {
    }

    public TouchPadData(TouchPad touchPad)
    {
      this.ySensitivity = touchPad.Ysensitivity;
      this.verticalAxisName = touchPad.VerticalAxisName;
      this.xMaxMovementRange = touchPad.xMaxMovementRange;
      this.yMaxMovementRange = touchPad.yMaxMovementRange;
      this.controlType = touchPad.controlType;
      this.controlsCameraRebound = touchPad.controlsCameraRebound;
    }

    internal void ApplyTo(TouchPad touchPad)
    {
      touchPad.Ysensitivity = this.ySensitivity;
      touchPad.VerticalAxisName = this.verticalAxisName;
      touchPad.xMaxMovementRange = this.xMaxMovementRange;
      touchPad.yMaxMovementRange = this.yMaxMovementRange;
      touchPad.controlType = this.controlType;
      touchPad.controlsCameraRebound = this.controlsCameraRebound;
    }
  }
}
