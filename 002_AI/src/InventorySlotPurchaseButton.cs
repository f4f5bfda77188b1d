/*
 * Sets a slot's purchase button label and click action, and finds the button and text components
 * when they are first used.
 */
using System;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using EvviNex;

public class InventorySlotPurchaseButton : UIBehaviour
{
    [SerializeField, AssetsOnly]
    private TMP_SpriteAsset defaultSpriteAsset;
    
    private ButtonEvent buttonEvent;
    private TextMeshProUGUI buttontext;

    public ButtonEvent ButtonEvent
    {
        // The component is looked up through the helper with the backing field and reused on later
        // reads.
        get => this.GetComponentIfNull(ref buttonEvent);
    }
    
    public TextMeshProUGUI ButtonText
    {
        get => this.GetComponentInChildrenIfNull(ref buttontext);
    }

    
    
    public void UpdateButton(string newText, Action onButtonClick)
    {
        if (ButtonText != null)
        {
            // The default sprite asset is set before the text, so sprite tags in the new price
            // text resolve against that asset.
            ButtonText.spriteAsset = defaultSpriteAsset;
        }
        
        ButtonText?.SetText(newText);

        if (onButtonClick != null)
        {
            // A listener is added only when an action is given. Passing null leaves the existing
            // listeners as they are.
            ButtonEvent?.AddListener(onButtonClick);
        }
    }
}
