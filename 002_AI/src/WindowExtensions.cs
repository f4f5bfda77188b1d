using System.Collections.Generic;
using UnityEngine;
using EvviNex;
using UGeneration;
using UGeneration.Ex;

/// <summary>
/// These casts throw InvalidCastException when an entry is a BellaRenBaseWindow that is not a
/// Window.
/// </summary>
public static class WindowExtensions
{
    public static Window AsWindow(this BellaRenBaseWindow iWindowMenu)
    {
        return (Window)iWindowMenu;
    }

    /// <summary>
    /// Throws on an empty stack; callers check Count first.
    /// </summary>
    public static Window PopWindow(this Stack<BellaRenBaseWindow> stack)
    {
        return stack.Pop().AsWindow();
    }

    public static Window PeekWindow(this Stack<BellaRenBaseWindow> stack)
    {
        return stack.Peek().AsWindow();
    }

    /// <summary>
    /// Treats the list's last element as the top of the stack.
    /// </summary>
    public static Window PopWindow(this List<BellaRenBaseWindow> list)
    {
        BellaRenBaseWindow windowMenu = list.GetLast();
        list.Remove(windowMenu);
        return windowMenu.AsWindow();
    }

    public static Window PeekWindow(this List<BellaRenBaseWindow> list)
    {
        return list.GetLast().AsWindow();
    }
}
