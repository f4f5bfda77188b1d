/*
 * Inspector-filled asset describing one emoji keyed by an Emote value. It exposes its premium
 * flag, chat text, server name, icon sprite and prefab read-only. EmoteData and StickerData extend
 * it, and EmojiDataCollection looks entries up by id or by ServerName.
 */
using UnityEngine;

#pragma warning disable 0649

[CreateAssetMenu(fileName = "EmojiData", menuName = "UGenData/Objects/EmojiData", order = 1)]
public class EmojiData : UGenBaseScriptableObject<Emote>
{
    public bool Premium => premium;
    public string ChatText => chatText;
    public string ServerName => serverName;
    public Sprite IconSprite => iconSprite;
    public GameObject Prefab => prefab;

    [SerializeField]
    private bool premium;
    [SerializeField]
    private string chatText = string.Empty;
    [SerializeField]
    private string serverName = string.Empty;
    [SerializeField]
    private Sprite iconSprite;
    [SerializeField]
    private GameObject prefab;

    public EmojiData(string debug, Emote defaultType) : base(debug, defaultType)
    {
    }
}
