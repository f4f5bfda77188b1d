/*
 * EmojiData variant for emotes that adds an animation name and a particle effect id. The name is
 * hashed with Animator.StringToHash on every AnimationHashId read. EmojiDataCollection serves
 * these through its emote lookups and leaves them out of the guestbook list.
 */
using UnityEngine;

#pragma warning disable 0649

[CreateAssetMenu(fileName = "EmoteData", menuName = "UGenData/Objects/EmoteData", order = 2)]
public class EmoteData : EmojiData
{
    public string AnimationName => animationName;
    [Sirenix.OdinInspector.ReadOnly]
    public int AnimationHashId => Animator.StringToHash(animationName);

    [SerializeField]
    private string animationName = string.Empty;
    [SerializeField]
    public ParticleEffectId particleEffectId;

    public EmoteData(string debug, Emote defaultType) : base(debug, defaultType)
    {
    }
    
    public enum ParticleEffectId : byte
    {
        none,
        sprinkles,
        countDown,
        ninjaSmoke,
        pirateCannonBlast,
        scienceSmoke,
        count
    }
}
