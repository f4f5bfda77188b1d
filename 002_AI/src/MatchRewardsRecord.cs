/*
 * Holds one player's rewards from a match as deserialized fields, with helpers that classify the
 * ad reward and the card drawn.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using EvviNex;

[Serializable]
public class MatchRewardsRecord
{
    public int player;
    public int credits;
    public int bonus_credits;
    public bool full;

    public CardDraw card_draw;
    public ItemPackageRecord ad_reward;
    public ItemPackageRecord ad_reward_preview;

    public PackageYield[] rewards;
    public PackageYield[] bonus;
    
    /// <summary>
    /// Checks run in order: credits in the actual ad reward outrank a roleplay set in the preview,
    /// which outranks gadgets in the preview. If none match, the result is None.
    /// </summary>
    public AdManager.AdRewardType RewardType => ad_reward.ContainsCredits ? AdManager.AdRewardType.CreditBonus :
                                                ad_reward_preview.ContainsRoleplaySet ? AdManager.AdRewardType.RoleplayRental :
                                                ad_reward_preview.ContainsGadgets ? AdManager.AdRewardType.GadgetRental : AdManager.AdRewardType.None;


    [Serializable]
    public class CardDraw
    {
        public string gadget;
        public string kind;
        
        /// <summary>
        /// The JSON key "object" is read into this field.
        /// </summary>
        [JsonProperty(PropertyName = "object")]
        public string friendlyId;
        
        public int cards_new;
        public int cards_total;
        public bool complete;
        public int converted_credits;

        public bool IsBlock => !kind.IsNullOrEmpty() && kind.Contains("block");

        /// <summary>
        /// A non-empty gadget alone makes this true, whatever kind holds.
        /// </summary>
        public bool IsGadget => (!kind.IsNullOrEmpty() && kind.Contains("gadget")) ||
                                (!gadget.IsNullOrEmpty());

        /// <summary>
        /// A non-empty gadget overrides the value read from the "object" key.
        /// </summary>
        public string FriendlyId => !gadget.IsNullOrEmpty()
            ? gadget
            : friendlyId;
    }
}
