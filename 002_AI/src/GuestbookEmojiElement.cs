using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An emoji toggle on the guestbook entry form: selecting adds the emoji to the visitor's entry,
/// selecting again removes it. Unselected buttons are disabled while the entry is full.
/// </summary>
public class GuestbookEmojiElement : MonoBehaviour
{
    [SerializeField] private Emote emojiType;
    [SerializeField] private Button button;
    [SerializeField] private GameObject selectedHighlight;

    private bool isActive;

    public Emote EmojiType => emojiType;

    public void UE_SelectEmoji()
    {
        var gb = SingleWindow<GuestbookMenuController>.instance;
        if (gb == null) return;
        if (isActive)
        {
            SetInactive();
            gb.RemoveEmoji(emojiType);
        }
        else
        {
            isActive = true;
            if (selectedHighlight != null) selectedHighlight.SetActive(true);
            gb.AddEmoji(this, emojiType);
        }
    }

    public void SetInactive()
    {
        isActive = false;
        if (selectedHighlight != null) selectedHighlight.SetActive(false);
    }

    public void EnableIfInactive() { if (!isActive && button != null) button.interactable = true; }

    public void DisableIfInactive() { if (!isActive && button != null) button.interactable = false; }
}
