/*
 * One portrait slot of the roulette. It holds a PlayerCharacter, shows that player's avatar
 * picture or a default picture, turns a highlight layer on and off, and switches its border
 * between a neutral and an active color.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoulettePortraitItem : MonoBehaviour {
    [SerializeField] CanvasGroup portraitHighlight = null;
    [SerializeField] CanvasGroup portraitDefault = null;
    [SerializeField] Image portraitIcon = null;
    [SerializeField] Image portraitBorder = null;
    
    [SerializeField] Color neutralBorderColor = Color.gray;
    [SerializeField] Color activeBorderColor = Color.red;

    private PlayerCharacter playerCharacter;

    public void SetHighlight(bool isOn)
    {
        if (isOn)
        {
            CanvasHider.Activate(portraitHighlight);
        }
        else
        {
            CanvasHider.Deactivate(portraitHighlight);
        }
    }

    /// <summary>
    /// Resetting the border to neutral clears the active color a reused slot may still have from
    /// the previous round.
    /// </summary>
    public void SetPlayer(PlayerCharacter player)
    {
        playerCharacter = player;
        UpdatePlayerIcon();
        portraitBorder.color = neutralBorderColor;

    }

    public PlayerCharacter GetPlayer()
    {
        return playerCharacter;
    }

    public void SetActiveColor()
    {
        portraitBorder.color = activeBorderColor;
    }
    
    /// <summary>
    /// The default picture is shown first and stays shown when the player is null; it is hidden
    /// only after the avatar's portrait has been added to the icon.
    /// </summary>
    private void UpdatePlayerIcon()
    {
        CanvasHider.Activate(portraitDefault);
        
        if (playerCharacter == null) return;
        
        playerCharacter.playerAvatar.AddPortraitToImage(portraitIcon);
        CanvasHider.Deactivate(portraitDefault);
    }
}
