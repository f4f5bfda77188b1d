using System;
using UnityEngine;

/// <summary>
/// Per-content options that ModalWindow.Push reads; by default both the background and the close
/// button are shown.
/// </summary>
public class ModalWindowProperties
{
    public bool IncludeBackground = true;
    public bool IncludeCloseButton = true;
    public Sprite BackgroundSprite;
    public Action CloseButtonAction;
}
