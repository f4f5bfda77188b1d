/*
 * A button that switches the owner's personal level between public and private. Refresh shows it
 * only to the owner in their own personal level outside construction, and it loads the stored
 * privacy asynchronously to pick the sprite. A click opens a confirmation dialog worded for the
 * opposite state. Accepting flips the flag, plays a door sound, writes the flag into the current
 * level record, saves it, and kicks visitors when the level becomes private.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeBasePrivateButton : MonoBehaviour
{
  [SerializeField]
  Image toggleImage;
  [SerializeField]
  Sprite openSprite;
  [SerializeField]
  Sprite closedSprite;

  private string privateCloseMsg = "Close Home Base to the Public";
  private string privateOpenMsg = "Open Home Base to the Public";
  private string secondaryCloseMsg = "If there are any visitors in your HomeBase, they will be kicked out.";
  private string secondaryOpenMsg = "People will be able to visit your Home Base even when you're not there.";
  private string buttonCloseMsg = "Make Private";
  private string buttonOpenMsg = "Make Public";
  private string buttonCancelMsg = "Cancel";

  /// <summary>
  /// Local mirror of the level's privacy; it stays false until a Refresh callback or an accepted
  /// toggle.
  /// </summary>
  bool isPrivate = false;
  bool showButton
  {
    get => NetworkManager.isPersonalDaldatec && !GameStateManager.isStateConstruction && NetworkManager.ownsLevel;
  }

  /// <summary>
  /// Does nothing before login and activation, so the button's active state is left as it was.
  /// </summary>
  public void Refresh()
  {
    if (!LoginManager.isLoggedInAndActivated)
    {
      return;
    }

    gameObject.SetActive(showButton);

    if (!showButton)
    {
      return;
    }

    // The sprite is set only when the load callback runs, not during Refresh.
    SaveLoadManager.GetCurrentPersonalDaldatec(lr =>
    {
      isPrivate = lr.isPrivate;
      UpdateSprite();
    });
  }

  private void UpdateSprite()
  {
    // A private level shows openSprite and a public one shows closedSprite.
    toggleImage.sprite = isPrivate ? openSprite : closedSprite;
  }

  public void UE_TogglePQPrivacy()
  {
    if (!LoginManager.isLoggedInAndActivated || PlayerCharacter.localInstance == null)
    {
      return;
    }

    // Example: when public, the dialog reads "Close Home Base to the Public" with a "Make Private"
    // button and the kick warning below it.
    SingleModalContent<DialogBox>.instance.Open(
            isPrivate ? privateOpenMsg : privateCloseMsg,
            OnPrivacyAccept,
            isPrivate ? buttonOpenMsg : buttonCloseMsg, null, buttonCancelMsg, false);

    SingleModalContent<DialogBox>.instance.UseSecondaryText(isPrivate ? secondaryOpenMsg : secondaryCloseMsg);
  }

  private void OnPrivacyAccept()
  {
    // The flag, sprite and sound change at once, before the level record is loaded and saved.
    isPrivate = !isPrivate;

    UpdateSprite();

    if (isPrivate)
    {
      DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("DoorClose");
    }
    else
    {
      DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("DoorOpen");
    }

    SaveLoadManager.GetCurrentPersonalDaldatec(lr =>
    {
      lr.@private = isPrivate;
      SaveLoadManager.currentPQ = lr;
      SaveLoadManager.instance.SaveLevelToFile(null);

      // Visitors are kicked only after the save is requested, and only when switching to private.
      if (isPrivate)
      {
        PlayerCharacter.localInstance.KickVistorsFromPQ();
      }
    });
  }
}
