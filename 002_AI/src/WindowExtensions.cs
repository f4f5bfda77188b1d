using System.Collections.Generic;
using UnityEngine;
using EvviNex;

/// <summary>
/// These casts throw InvalidCastException when an entry is a UGenBaseWindow that is not a
/// Window.
/// </summary>
public static class WindowExtensions
{
    public static Window AsWindow(this UGenBaseWindow iWindowMenu)
    {
        return (Window)iWindowMenu;
    }

    /// <summary>
    /// Throws on an empty stack; callers check Count first.
    /// </summary>
    public static Window PopWindow(this Stack<UGenBaseWindow> stack)
    {
        return stack.Pop().AsWindow();
    }

    public static Window PeekWindow(this Stack<UGenBaseWindow> stack)
    {
        return stack.Peek().AsWindow();
    }

    /// <summary>
    /// Treats the list's last element as the top of the stack.
    /// </summary>
    public static Window PopWindow(this List<UGenBaseWindow> list)
    {
        UGenBaseWindow windowMenu = list.GetLast();
        list.Remove(windowMenu);
        return windowMenu.AsWindow();
    }

    public static Window PeekWindow(this List<UGenBaseWindow> list)
    {
        return list.GetLast().AsWindow();
    }
}
