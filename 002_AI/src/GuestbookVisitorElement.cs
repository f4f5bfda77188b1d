/*
 * Fills one guestbook list row from a GuestbookMenuController.GuestbookData: the name, a time and
 * a date parsed from the visit time string, a portrait loaded through AvatarPortraitCache, and
 * emoji icons.
 */
using System;
using TMPro;
using u;
using UnityEngine;
using UnityEngine.UI;

public class GuestbookVisitorElement : MonoBehaviour
{
    #region UNITY INSPECTOR

    [SerializeField]
    TextMeshProUGUI visitorName;

    [SerializeField]
    TextMeshProUGUI visitTime;

    [SerializeField]
    TextMeshProUGUI visitDate;

    [SerializeField]
    Image visitorPortrait;

    [SerializeField]
    Image[] emojiStrip;

    #endregion

    EmojiDataCollection collection { get => SingleMonoBehaviour<DataCollectionManager>.instance.EmojiData; }

    #region PUBLIC METHODS
    public void Populate(GuestbookMenuController.GuestbookData _data)
    {
        visitorName.SetText(_data.visitorName);

        // DateTime.Parse follows the current culture and throws on a string it cannot read.
        DateTime time = DateTime.Parse(_data.visitTime);

        visitTime.SetText(time.ToLongTimeString());
        visitDate.SetText(time.ToLongDateString());

        AvatarPortraitCache.Get(_data.visitorPortralURL, SetPortrait);
        SetEmojis(_data.emojis);
    }
    public void SetPortrait(Sprite portrait)
    {
        visitorPortrait.sprite = portrait;
    }
    /// <summary>
    /// Hides every slot first, then fills them by position. An unknown alias is logged and its slot
    /// stays hidden, so later icons keep their own index instead of moving left.
    /// </summary>
    public void SetEmojis(string[] _emojis)
    {
        for (int i = 0; i < emojiStrip.Length; i++)
            emojiStrip[i].gameObject.SetActive(false);

        for (int i = 0; i < emojiStrip.Length; i++)
        {
            if (i >= _emojis.Length)
                return;

            EmojiData emojiData = collection.GetGuestbookEmojiData(_emojis[i]);
            if (emojiData == null || emojiData.ServerName == null)
            {
                UnityEngine.Debug.LogError("Could not find guestbook emoji data for alias '" + _emojis[i] + "'");
                continue;
            }


            emojiStrip[i].gameObject.SetActive(true);
            emojiStrip[i].sprite = emojiData.IconSprite;
        }
    }
    #endregion
}
