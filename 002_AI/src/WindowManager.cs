/*
 * Holds two static stacks: stack for Window entries, which Window.PushInternal and PopInternal
 * maintain, and nonWindowStack for other UGenBaseWindow menus, maintained by PushWindowMenu and
 * PopWindowMenu. The other members query the tops, route network errors and clear both stacks in
 * bulk, each treating nonWindowStack first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using EvviNex;

public static class WindowManager
{
    public static Stack<UGenBaseWindow> stack = new Stack<UGenBaseWindow>();
    public static Stack<UGenBaseWindow> nonWindowStack = new Stack<UGenBaseWindow>();

    public static bool hasOpenWindow
    {
        get { return stack.Count > 0; }
    }

    public static bool hasOpenIWindowMenu
    {
        get { return nonWindowStack.Count > 0; }
    }

    public static bool hasAnyOpenWindow
    {
        get { return hasOpenWindow || hasOpenIWindowMenu; }
    }

    public static void NetworkErrorForWindows()
    {
        // The non-window top takes precedence, and only one entry receives the error.
        if (nonWindowStack.IsGreaterThanZero())
        {
            nonWindowStack.Peek().OnNetworkError();
        }
        else if (stack.IsGreaterThanZero())
        {
            stack.Peek().OnNetworkError();
        }
    }

    public static void PopAllWindows()
    {
        // Each Pop must remove the top entry, or this loop never ends; a destroyed entry is popped
        // here.
        while (nonWindowStack.Count > 0)
        {
            var iWindowMenu = nonWindowStack.Peek();

            if (iWindowMenu != null) iWindowMenu.Pop();
            else nonWindowStack.Pop();
        }

        while (stack.Count > 0)
        {
            var window = stack.PeekWindow();
            // escapePopsThis is a plain field, still readable on a destroyed window, which is
            // popped here.
            if (window.escapePopsThis)
            {
                if (window != null) window.Pop();
                else stack.Pop();
            }
            else break;
        }
    }

    /// <summary>
    /// Pops entries directly and deactivates them, so Window.PopInternal is skipped along with its
    /// onPop, lighting reset and TurnOffMenus. The dialog state is read before clearing, and an
    /// open error dialog is pushed back afterwards, so it survives. The GetType equality matches
    /// ModalWindow exactly, not its subclasses.
    /// </summary>
    public static void ClearAllButDialogBoxes()
    {
        if (stack.Count > 0 || nonWindowStack.Count > 0)
        {
            bool waserror = SingleModalContent<DialogBox>.instance.isOpen;
            while (nonWindowStack.Count > 0)
            {
                var iv = nonWindowStack.Pop();
                if (iv.GetType() == typeof(ModalWindow))
                {
                    ((ModalWindow)iv).PopAllButSelf();
                }
                iv.gameObject.SetActive(false);
            }

            while (stack.Count > 0)
            {
                var iv = stack.PopWindow();
                if (iv.GetType() == typeof(ModalWindow))
                {
                    ((ModalWindow)iv).PopAllButSelf();
                }
                iv.gameObject.SetActive(false);
            }

            if (waserror && SingleModalContent<DialogBox>.instance.IsError)
            {
                SingleModalContent<DialogBox>.instance.Push(true, false);
            }
        }
    }

    public static Window GetTopWindow()
    {
        // Returns null on an empty stack, where Peek would throw InvalidOperationException.
        if (stack.Count < 1)
        {
            return null;
        }
        return stack.PeekWindow();
    }

    public static UGenBaseWindow GetTopNonWindow()
    {
        if (nonWindowStack.Count < 1)
        {
            return null;
        }
        return nonWindowStack.Peek();
    }

    //Extensions
    public static void WindowPush(this UGenBaseWindow window)
    {
        window.Push();
    }

    public static void WindowPushThenSetMenuOn(this Window window)
    {
        window.PushThenSetMenuOn();
    }

    public static void WindowPop(this UGenBaseWindow window)
    {
        window.Pop();
    }

    public static void WindowReplaceTop(this Window window)
    {
        window.ReplaceTop();
    }

    public static void PushWindowMenu(this UGenBaseWindow windowMenu, bool isReplace = false)
    {
        // A menu already in the stack, or a null one, is not pushed again.
        if ((nonWindowStack.Contains(windowMenu) == false))
        {
            if (windowMenu == null)
                return;

            if (nonWindowStack.Count > 0)
            {
                UGenBaseWindow block;

                if (isReplace == false)
                {
                    block = nonWindowStack.Peek();
                }
                else
                {
                    // With isReplace, the current top leaves the stack, so the new menu takes its
                    // place.
                    block = nonWindowStack.Pop();
                }

            }

            nonWindowStack.Push(windowMenu);
        }
    }

    public static void PopWindowMenu(this UGenBaseWindow windowMenu)
    {
        // Removes the top entry whenever windowMenu is anywhere in the stack, so calling it for a
        // menu below the top removes the top one instead.
        if (nonWindowStack.Count > 0 && nonWindowStack.Contains(windowMenu))
        {
            nonWindowStack.Pop();
        }
    }
}
