/*
 * One button in an emote panel. Populate stores the EmojiData and shows its icon, and a click
 * through UE_Emote logs analytics and makes the local player perform it. EmoteData entries play a
 * named animation with its particle effect and add 1 to the EmotesUsed metric. Any other emoji
 * goes through DoEmote. Buttons without the recent flag also add their type to the panel's recent
 * list.
 */
using UnityEngine;

public class ChatEmoteButton : MonoBehaviour
{
    public EmojiData EmojiData { get; private set; }

    [SerializeField] private UnityEngine.UI.Image _image;

    internal bool recent = false;

    internal void Populate(EmojiData emojiData)
    {
        EmojiData = emojiData;
        _image.sprite = emojiData.IconSprite;
    }

    public void UE_Emote()
    {
        Emote();
    }

    private void Emote()
    {
        UGen.GALogEventByOutpostType("SpeedwayEmo", OvermapOutpostType.Movement);
        UGen.GALogEventByOutpostType("FindersEmo", OvermapOutpostType.Discovery);
        UGen.GALogEventByOutpostType("CommonsEmo", OvermapOutpostType.Commons);
        UGen.GALogEventByOutpostType("BackyardEmo", OvermapOutpostType.PVP_0);
        UGen.GALogEventByOutpostType("BackyardEmo", OvermapOutpostType.PVP_1);
        UGen.GALogEventByOutpostType("BackyardEmo", OvermapOutpostType.PVP_2);

        if (EmojiData is EmoteData)
        {
            UGen.GALogEvent("EMOTE_USED");
            UGen.GALogEventWithCondition("D0EMOTE_USED", LoginManager.IsD0);

            EmoteData emote = (EmoteData)EmojiData;
            // The check ignores case, so any animation name containing "dance" also triggers the
            // dance analytics.
            if (emote.AnimationName.ToLower().Contains("dance"))
            {
                PlayerCharacter.localInstance?.DoDanceAnalytics();
            }

            PlayerCharacter.localInstance?.ExpressEmote(emote.AnimationName, emote.particleEffectId);
            ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.EmotesUsed, 1);
        }
        else // emoji
        {
            PlayerCharacter.localInstance?.DoEmote(EmojiData.Type);
        }

        // Buttons marked recent skip AddRecent.
        if(!recent)
            HUDBehaviour<EmotePanel>.instance.AddRecent(EmojiData.Type);
    }
}
