/*
 * Stack-managed screen. PushInternal records the previous top of WindowManager.stack, pushes this
 * window, hides the previous one or tells it a modal opened, activates itself and turns the game
 * menu on. PopInternal acts only when this window is on top, reactivating the next window or
 * turning menus off when the stack empties. Lighting updates when the stack goes from empty to one
 * entry and resets when it returns to empty. onPush and onPop fire after each change, and
 * WindowParentToggle listens to them.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class Window : UGenBaseWindow
{
    [HideInInspector]
    public UnityEvent onPop;
    [HideInInspector]
    public UnityEvent onPush;

    /// <summary>
    /// Window.PopAll and WindowManager.PopAllWindows stop at the first window whose flag is false,
    /// leaving it and everything beneath it on the stack.
    /// </summary>
    [HideInInspector]
    public bool escapePopsThis = true;

    /// <summary>
    /// When true, a push leaves the covered window active and a pop does not reactivate the
    /// revealed one.
    /// </summary>
    private bool isMultiWindowAllowed = false;

    [BoxGroup("Window Settings")]
    public bool useCameraFieldOfView;

    /// <summary>
    /// Applied to the canvas world camera while enabled; the earlier value is kept in
    /// _storedCanvasCameraFieldOfView and restored on disable.
    /// </summary>
    [BoxGroup("Window Settings"), Range(.01f, 179f)]
    public float canvasCameraFieldOfView;
    private float _storedCanvasCameraFieldOfView;

    /// <summary>
    /// FreezePlayer reads this only from the top window, so a covered window's setting has no
    /// effect.
    /// </summary>
    protected virtual bool freezePlayer
    {
        get { return true; }
    }

    public static bool FreezePlayer
    {
        get { return WindowManager.GetTopWindow() != null && WindowManager.GetTopWindow().freezePlayer; }
    }

    public static bool HasOpenWindow
    {
        // True when either stack has something on top.
        get { return WindowManager.GetTopWindow() != null || WindowManager.GetTopNonWindow() != null; }
    }

    public bool IsOpen
    {
        // True only for the top of WindowManager.stack, so a window still active beneath a
        // multi-window top reports false.
        get { return this == WindowManager.GetTopWindow(); }
    }

    internal bool isPushed
    {
        get { return WindowManager.stack.Contains(this); }
    }

    protected override void OnEnable()
    {
        Validate();

        if (Controller.GetButton(ControllerButtonType.Pickup))
        {
            bool button = Controller.GetButton(ControllerButtonType.Pickup);
        }

        if (useCameraFieldOfView)
        {
            // With no canvas nothing is stored, and OnDisable also skips restoring because it
            // checks Canvas too.
            if (Canvas == null)
                return;
            _storedCanvasCameraFieldOfView = Canvas.worldCamera.fieldOfView;
            Canvas.worldCamera.fieldOfView = canvasCameraFieldOfView;
        }
    }

    protected override void OnDisable()
    {
        if (GameStateManager.IsQuitting() == false)
        {
            Validate();
        }

        if(useCameraFieldOfView && Canvas != null)
        {
            Canvas.worldCamera.fieldOfView = _storedCanvasCameraFieldOfView;
        }
    }

    public virtual void Init() { }

    public override void Push(bool isModal = false)
    {
        PushInternal(false, true, isModal);
    }

    [BoxGroup("Window Settings")]
    [HorizontalGroup("Window Settings/PushPop")]
    [Button(ButtonSizes.Medium)]
    [LabelText("Push")]
    public void SimulatePushInEditor()
    {
        // Reuses the isModal value left by the last push.
        Push(isModal);
    }

    //call when pushing additional windows on after initializing the one youre currently on.
    public virtual void PushThenSetMenuOn()
    {
        // forceMenusOn false defers SetMenuOn until this window is active and onPush has run.
        PushInternal(false, false, false);
    }

    protected override void PushInternal(bool isReplace, bool forceMenusOn, bool isModal = false)
    {
        Window e = this;
        this.isModal = isModal;

        // With forceMenusOn, the menu is turned on before the stack changes, and only if it is
        // off.
        if (forceMenusOn && SingleMonoBehaviour<GameStateManager>.instance != null && !SingleMonoBehaviour<GameStateManager>.instance.menuOn)
        {
            SingleMonoBehaviour<GameStateManager>.instance.SetMenuOn(true);
        }

        //get top window
        Window window = null;
        if (WindowManager.stack.Count > 0)
        {
            // For a replace, the old top leaves the stack here and is then hidden below like any
            // covered window; its onPop does not fire.
            window = isReplace ? WindowManager.stack.PopWindow() : WindowManager.stack.PeekWindow();
        }

        WindowManager.stack.Contains(this);

        //push new window on
        WindowManager.stack.Push(this);

        // A count of 1 means the stack was empty; pushing onto an empty stack updates lighting,
        // and a second push does not.
        if (WindowManager.stack.Count == 1)
        {
            SingleMonoBehaviour<UIManager>.instance?.UpdateLighting();
        }

        if (window != null)
        {
            if (isModal)
            {
                // A modal push needs this to be a ModalWindow for the cast. The covered window
                // stays active and is only told a modal opened, unless the error dialog is open.
                if (!((ModalWindow)e).ErrorDialogIsOpen)
                {
                    window.OnModalWindow(true);
                }
            }
            else if (!isMultiWindowAllowed)
            {
                window.gameObject.SetActive(false);
            }
        }

        gameObject.SetActive(true);

        if (onPush != null)
        {
            onPush.Invoke();
        }

        if (!forceMenusOn && SingleMonoBehaviour<GameStateManager>.instance != null)
        {
            SingleMonoBehaviour<GameStateManager>.instance.SetMenuOn(true);
        }
    }

    [BoxGroup("Window Settings")]
    [HorizontalGroup("Window Settings/PushPop")]
    [Button(ButtonSizes.Medium)]
    [LabelText("Pop")]
    public override void Pop()
    {
        PopInternal();
    }

    protected override void PopInternal()
    {
        // Read before the pop, because the top changes afterwards; if the ModalWindow was on top,
        // the window revealed beneath it is told the modal closed.
        var isModalOpen = SingleWindow<ModalWindow>.instance.IsOpen;
        //protect from impossible pop
        if (WindowManager.stack.Count == 0)
        {
            return;
        }

        //protect from spam
        if (WindowManager.stack.PeekWindow() != this)
        {
            return;
        }
        // A count of 1 means this pop empties the stack, mirroring the UpdateLighting call in
        // PushInternal.
        if (WindowManager.stack.Count == 1)
        {
            SingleMonoBehaviour<UIManager>.instance?.ResetLighting();
        }

        //pop old window
        WindowManager.stack.PopWindow();

        //disable old window
        gameObject.SetActive(false);

        //activate new window, otherwise turn off menus
        if (WindowManager.stack.Count > 0)
        {
            if (isModalOpen)
            {
                WindowManager.stack.PeekWindow().OnModalWindow(false);
            }
            if (!isMultiWindowAllowed)
            {
                WindowManager.stack.PeekWindow().gameObject.SetActive(true);
            }

        }
        else
        {
            SingleMonoBehaviour<GameStateManager>.instance.TurnOffMenus();
        }

        // Runs after every pop that gets past the guards, whether or not windows remain.
        SingleWindow<LevelUpScreen>.instance.TryShowGenericReward(false);

        if (onPop != null)
        {
            onPop.Invoke();
        }
    }

    public override void OnModalWindow(bool modalOpened = true)
    {

    }

    public void PushAsMultiWindow(bool isMultiWindow, Action onPushFinished = null)
    {
        // The flag stays set for later pushes and pops of this window until it is changed again.
        isMultiWindowAllowed = isMultiWindow;
        PushInternal(false, true, isModal);
    }

    public void PopAsMultiWindow(bool isMultiWindow)
    {
        isMultiWindowAllowed = isMultiWindow;
        PopInternal();
    }

    public virtual void PopAll()
    {
        while (WindowManager.stack.Count > 0)
        {
            var window = WindowManager.stack.PeekWindow();
            // Each Pop here is called on the current top, so it passes the top check and the loop
            // advances; a window that escape may not pop ends the loop.
            if (window.escapePopsThis) window.Pop();
            else break;
        }
    }

    public virtual void ReplaceTop()
    {
        // Removes and hides the current top, then pushes this window with the menu forced on.
        PushInternal(true, true);
    }

    protected void Validate()
    {
    }
    
}
