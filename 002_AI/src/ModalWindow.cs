/*
 * Singleton overlay that hosts a stack of ModalContent pages. Push sets the canvas, gray bar,
 * background and close button from the new content's Properties, and opens the window itself only
 * when the stack was empty. It then hides or returns the previous top before parenting,
 * activating, fading in and stacking the new content. Pop returns the top entry and either reveals
 * the next one or closes the window when none remain. While an error DialogBox is on top, every
 * further push is ignored.
 */
using System.Collections.Generic;
using TMPro;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;

public class ModalWindow : SingleWindow<ModalWindow>
{
    [SerializeField]
    private Image background;
    [SerializeField]
    public Button closeButton;
    [SerializeField]
    private GameObject extraMenuButton;
    [SerializeField]
    private GameObject grayBar;
    [SerializeField]
    private ModalBottomBar bottomBar;
    [SerializeField]
    private Button restorePurchasesButton;

    private bool hideTopBar;
    private bool wasTopBarEnabled;

    /// <summary>
    /// The top of this stack is the visible page; entries beneath it are kept but deactivated.
    /// </summary>
    internal Stack<ModalContent> contents
    {
        get { return m_contents; }
    }

    private Stack<ModalContent> m_contents = new Stack<ModalContent>();

    public bool ErrorDialogIsOpen
    {
        // Uses an exact type match, so a subclass of DialogBox never counts; Count is checked
        // first because ActiveModalContent is null on an empty stack.
        get {return contents.Count > 0 && ActiveModalContent.GetType() == typeof(DialogBox) && ((DialogBox)ActiveModalContent).IsError;}
    }

    public ModalContent ActiveModalContent
    {
        get
        {
            if (contents.Count > 0)
            {
                return contents.Peek();
            }
            return null;
        }
    }

    public void ToggleGrayBar(ModalContent content)
    {
        // The gray bar shows for everything except an exact DialogBox; for example, a
        // CurrencyPurchaseModal gets the bar turned on.
        bool isBarOn = content.GetType() != typeof(DialogBox);
        grayBar.SetActive(isBarOn);
        bool isRestoreButtonOn = content.GetType() == typeof(CurrencyPurchaseModal);
        SetPlatformDependantObjects(isRestoreButtonOn);
    }

    public void ToggleBottomBar(bool show)
    {
        bottomBar.SetVisibility(show);
    }

    public void ShowConfirmPurchaseButton(bool show)
    {
        bottomBar.ShowConfirmPurchaseButton(show);
    }

    public void SetCostLabels(int totalCost, int discountedCost, int discount)
    {
        bottomBar.SetSelectedCost(totalCost);
        bottomBar.SetTotalCost(discountedCost);
        bottomBar.SetDiscount(discount);
    }

    private void SetPlatformDependantObjects(bool isActive)
    {
        if (restorePurchasesButton != null)
        {
            restorePurchasesButton.SetActive(false);
        }
    }

    public void ShowDismissButton()
    {
        if (closeButton)
        {
            closeButton.gameObject.SetActive(true);
        }
    }

    public void HideDismissButton()
    {
        if (closeButton)
        {
            closeButton.gameObject.SetActive(false);
        }
    }

    public override void Init()
    {
        base.Init();
        // Keeps the window's parent alive across scene loads, so the whole modal hierarchy and any
        // pages parented under it persist; Init throws if the window has no parent.
        DontDestroyOnLoad(transform.parent.gameObject);
    }

    public void UpdateCanvas(bool isErrorDialog)
    {
        if (Canvas != null)
        {
            // Error dialogs render as a screen overlay at sorting order 32767, the top of Unity's
            // 16-bit range, above any camera-space canvas.
            if (isErrorDialog)
            {
                Canvas.overrideSorting = true;
                Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                Canvas.worldCamera = UIManager.uiCamera;
                Canvas.planeDistance = 100;
                Canvas.sortingOrder = 32767;
            }
            else
            {
                // Normal modals render through the UI camera on the Top sorting layer at order
                // 9999.
                Canvas.renderMode = RenderMode.ScreenSpaceCamera;
                Canvas.worldCamera = UIManager.uiCamera;
                Canvas.planeDistance = 100;
                Canvas.sortingLayerName = "Top";
                Canvas.sortingOrder = 9999;
            }
        }
    }

    public void Push(ModalContent content, bool hideTopBar = true, bool clearStack = false)
    {
        // Do not push a new one on if the dialog is up
        if (ErrorDialogIsOpen) {
            return;
        };

        // Every accepted push puts the canvas back into camera mode, so an error-dialog layout set
        // earlier does not carry over.
        UpdateCanvas(false);

        ToggleGrayBar(content);

        // A missing reference only logs a warning; the push still goes ahead.
        if (background == null)
        {
            Debug.LogWarning("No background obj found for modal window! You're probably calling Dialog Box incorrectly");
        }
        if (closeButton == null)
        {
            Debug.LogWarning("No close button found for modal window! You're probably calling Dialog Box incorrectly");
        }
        else
        {
            ShowDismissButton();
        }

        // Background is only ever turned on here; the close button shown by ShowDismissButton
        // above is then set to follow the setting.
        if (content.Properties.IncludeBackground && background != null)
        {
            background.gameObject.SetActive(content.Properties.IncludeBackground);
        }

        if (closeButton != null)
        {
            closeButton.gameObject.SetActive(content.Properties.IncludeCloseButton);
        }

        // A null sprite keeps whatever sprite the previous content set.
        if (content.Properties.BackgroundSprite != null && background != null)
        {
            background.sprite = content.Properties.BackgroundSprite;
        }

        // The first content opens the window itself through the base window stack; later pushes
        // leave the window where it is.
        if (contents.Count == 0)
        {
            ModalPushInternal(hideTopBar);
        }
        else
        {
            if (clearStack)
            {
                //if we are going to clear the stack, we need to go through
                //the list and call return on everything, otherwise the UI
                //will not be handled properly
                foreach (ModalContent modalContent in contents)
                {
                    modalContent.Return();
                }
                contents.Clear();
            }
            else { 
                // Without clearStack the old top stays in the stack, only hidden, and Pop
                // reactivates it later.
                contents.Peek().gameObject.SetActive(false);
            }
        }

        
        // Passing false keeps the content's local layout values when it moves under the window.
        content.transform.SetParent(transform, false);
        content.gameObject.SetActive(true);
        content.FadeIn();
        contents.Push(content);
    }

    private void ModalPushInternal(bool hideTopBar)
    {
        // Do not push a new one on if the dialog is up
        if (ErrorDialogIsOpen) {
            return;
        };
        this.hideTopBar = hideTopBar;
        // Registers the window as modal, with menus forced on and no replace, following the
        // PushInternal parameter order.
        base.PushInternal(false, true, true);
    }

    /// <summary>
    /// Empty override, so this window ignores the modal-opened notification.
    /// </summary>
    public override void OnModalWindow(bool modalOpened = true)
    {

    }

    /// <summary>
    /// On an empty stack Pop only logs an error and still closes the window below.
    /// </summary>
    public override void Pop()
    {
        if (contents.Count > 0)
        {
            if (contents.Peek() != this)
            {
                contents.Pop().Return();
            }
        }
        else
        {
            Debug.LogError("Pop called on empty modal window");
        }

        // With two pages, Pop returns the top one and reactivates the page below; with one page,
        // it returns it and closes the window through PopInternal.
        if (contents.Count == 0)
        {
            base.PopInternal();
        }
        else
        {
            contents.Peek().gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns every page from the top down, then calls the inherited Pop to close the window
    /// itself.
    /// </summary>
    public override void PopAll()
    {
        while (contents.Count > 0)
        {
            contents.Pop().Return();
        }

        base.Pop();
    }

    /// <summary>
    /// Empties the stack but leaves the window open, and unlike Pop it reactivates nothing.
    /// </summary>
    public void PopAllButSelf()
    {
        while (contents.Count > 0)
        {
            contents.Pop().Return();
        }
    }
    
    public void CloseButtonAction()
    {
        // The close button works only while shown, so content with IncludeCloseButton false cannot
        // be closed this way.
        if (closeButton.gameObject.activeSelf)
        {
            Pop();
        }
    }

    public void ChangeBackgroundColor(Color32 color)
    {
        background.color = color;
    }

    public override void OnEscapeBack()
    {
        if (closeButton != null)
        {
            // Escape or back acts like a click on the close button and runs its onClick listeners,
            // even when the button is hidden.
            closeButton.onClick?.Invoke();
        }
    }
}
