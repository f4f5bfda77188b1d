/*
 * Plays a MasterAudio sound when the UI element is clicked. It uses customSound when IsNullOrEmpty
 * says it is set, and otherwise the name chosen by the clickSound enum.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;
using EvviNex;

public class ButtonSound : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Indexed by the Sound enum's integer value, so the enum and this array must keep the same
    /// order and length.
    /// </summary>
    private static readonly string[] soundStrings = new string[]
    {
        "click",
        "buyCredits",
        "enterCreditShop",
        "UseEmoji",
        "ExitMenu",
        "ArrowPress",
    };

    public enum Sound
    {
        click,
        buyCredits,
        enterCreditShop,
        useEmoji,
        exit,
        arrow,
    }

    public Sound clickSound;
    public string customSound;


    public void PlaySound()
    {
        MasterAudio.PlaySoundAndForget(customSound.IsNullOrEmpty() ? soundStrings[(int)clickSound] : customSound);
    }
    
    public void OnPointerClick( PointerEventData data )
    {
        if ( enabled )
        {
            PlaySound();
        }
    }

}
