/*
 * Button view of one token type. UpdateTokenData stores the data and sets the icon sprite through
 * UpdateImages, then UpdateButtonProperties recolors the button, shows the owned count and sets
 * interactivity. For the none type the CanvasGroup is disabled and dimmed. A count of zero
 * disables the Button and ButtonEvent and halves the full image's alpha. Clicks pass the current
 * data to the vending machine menu singleton.
 */
using System;
using ExitGames.Client.Photon;
using EvviNex;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TokenButton : TokenUIElement
{
    private float buttonDisabledAlpha = 0.65f;

    private Button button;
    private ButtonEvent buttonEvent;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// The icon is the Button's target graphic if that is an Image; otherwise this is null and
    /// UpdateImages throws.
    /// </summary>
    private UnityEngine.UI.Image iconImage => Button.targetGraphic as UnityEngine.UI.Image;

    public Button Button => this.GetComponentIfNull(ref button);
    public ButtonEvent ButtonEvent => this.GetComponentIfNull(ref buttonEvent);
    public CanvasGroup CanvasGroup => this.GetComponentIfNull(ref canvasGroup);

    public override void UpdateTokenData(TokenData newTokenData)
    {
        // Order matters: the base call sets currentTokenData, which UpdateButtonProperties then
        // reads.
        base.UpdateTokenData(newTokenData);
        UpdateButtonProperties();
    }

    protected override void UpdateImages()
    {
        iconImage.sprite = currentTokenData.TokenSprite;
    }

    private void UpdateButtonProperties()
    {
        UpdateButtonColors();
        UpdateQuantity();
        var isTokenButtonInteractable = currentTokenData.Type != TokenRecord.Type.none;
        CanvasGroup.interactable = isTokenButtonInteractable;
        CanvasGroup.blocksRaycasts = isTokenButtonInteractable;
        // The none type gets alpha 0.65 and no input; any other type gets full alpha and input.
        CanvasGroup.alpha = isTokenButtonInteractable ? 1.0f : buttonDisabledAlpha;
    }

    private void UpdateQuantity()
    {
        var tokenCount = TokenRecord.CountFromType(currentTokenData.Type);

        if (NumberToText != null)
        {
            NumberToText.TextNumberValue = tokenCount;
        }

        if (FullImage != null)
        {
            var imageColor = FullImage.color;
            // A count of 0 or below gives alpha 0.5; a count of 3, for example, gives 1.
            imageColor.a = tokenCount <= 0 ? 0.5f : 1;
            FullImage.color = imageColor;
        }

        if (Button != null)
        {
            // There are two separate gates: the CanvasGroup handles the none type, and this
            // handles an empty count.
            Button.interactable = tokenCount > 0;
        }
        
        if (this.ButtonEvent != null)
        {
            this.ButtonEvent.SetEnabled(tokenCount > 0);
        }
    }

    private void UpdateButtonColors()
    {
        var colors = Button.colors;
        var isTokenTypeFilled = currentTokenData.Type != TokenRecord.Type.none;
        var normalColor = isTokenTypeFilled ? currentTokenData.PrimaryColor : currentTokenData.SecondaryColor;
        var disabledColor = currentTokenData.SecondaryColor;

        // Any type other than none gets a white normal color and a gray disabled color. None uses
        // SecondaryColor for both, so PrimaryColor never reaches the button.
        if (isTokenTypeFilled && currentTokenData.Type != TokenRecord.Type.none)
        {
            normalColor = Color.white;
            disabledColor = Color.gray;
        }

        colors.normalColor = normalColor;
        colors.highlightedColor = normalColor;
        colors.disabledColor = disabledColor;
        // Pressed shares the disabled color, and highlighted shares the normal one.
        colors.pressedColor = disabledColor;
        Button.colors = colors;
    }

    public void OnTokenButtonClicked()
    {
        // The call is null-conditional, so clicks do nothing while no vending machine menu exists.
        SingleWindow<VendingMachineMenu>.instance?.ProcessTokenButtonClicked(currentTokenData);
    }
}
