using System;
using UnityEngine;

namespace EvviNex.UI
{
    public enum UGenButtonState { Default, Hover, Pressed, Disabled }

    /// <summary>One colour per button state; UGenButton uses it to override its states' image or text colours.</summary>
    [Serializable]
    public struct UGenButtonStateColorPalette
    {
        public Color Default, Hover, Pressed, Disabled;
    }

    /// <summary>What a click does: the event it fires and whether the button then stops taking input.</summary>
    [Serializable]
    public struct UGenButtonClickedData
    {
        [SerializeField] UEvent onButtonClickedEvent;
        public bool DisableButtonOnClicked;

        public UEvent OnButtonClickedEvent => onButtonClickedEvent ??= new UEvent();
    }

    [Serializable]
    public struct UGenImageData
    {
        public Sprite Sprite;
        public Color Color;
    }

    [Serializable]
    public struct UGenTextData
    {
        public Color Color;
    }

    [Serializable]
    public struct UGenAnimationData
    {
        public AnimationCurve Scale;
    }

    [Serializable]
    public struct UGenStateData
    {
        public bool Interactable;
    }

    /// <summary>A style asset that UI elements point at so one change restyles them all.</summary>
    [CreateAssetMenu(menuName = "EvviNex/Style Tag")]
    public class BellaRenStyleTag : ScriptableObject
    {
    }
}
