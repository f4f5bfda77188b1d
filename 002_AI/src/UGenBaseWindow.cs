using EvviNex;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Abstract base for window menus. Push and Pop choose a route by exact type. An object whose type
/// is exactly Window goes through the PushInternal and PopInternal hooks, which are empty here.
/// Every other type, including subclasses of Window, registers with WindowManager. Escape and
/// network errors both pop, and PopAll clears every window through WindowManager.
/// </summary>
public abstract class UGenBaseWindow : BellaRenUIBaseBehaviour, IWindowMenu
{
    protected bool isModal;

    protected bool isWindow
    {
        get
        {
            // This is an exact type comparison, so a ModalWindow instance, for example, yields
            // false.
            return (GetType() == typeof(Window));
        }
        
    }

    
    public virtual void Push(bool isModal = false)
    {
        if (isWindow)
        {
            PushInternal(false, true, isModal);
        }
        else
        {
            PushNonWindow();
        }
    }

    public virtual void Pop()
    {
        if (isWindow)
        {
            PopInternal();
        }
        else
        {
            PopNonWindow();
        }
    }

    protected virtual void PushInternal(bool isReplace, bool forceMenusOn, bool isModal = false) { }

    protected virtual void PopInternal() { }

    protected virtual void PushNonWindow(bool isReplace = false)
    {
        WindowManager.PushWindowMenu(this, isReplace);
    }

    protected virtual void PopNonWindow()
    {
        WindowManager.PopWindowMenu(this);
    }
    
    public virtual void OnEscapeBack()
    {
        Pop();
    }
    
    public virtual void OnModalWindow(bool modalOpened = true)
    {
    }

    public virtual void OnNetworkError()
    {
        Pop();
    }

    public virtual void PopAll()
    {
        WindowManager.PopAllWindows();
    }
}
