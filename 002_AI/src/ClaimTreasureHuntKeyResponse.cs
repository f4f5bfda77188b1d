/*
 * Treasure hunt key claim reply whose reward holds a kind string, a pkey and a quantity. GetReward
 * maps the kind string to TreasureHuntRewardType through a dictionary that each instance builds on
 * first use.
 */
using System.Collections.Generic;


[ResponseProgression]
public class ClaimTreasureHuntKeyResponse
{
    public TreasureHuntKeyData reward;

    public class TreasureHuntKeyData
    {
        public string kind;
        public string pkey;
        public long quantity;
        private Dictionary<string, TreasureHuntRewardType> rewardDictionary;
        /// <summary>
        /// Builds the map on the first read, so a deserialized instance creates no dictionary until
        /// something reads it.
        /// </summary>
        public Dictionary<string, TreasureHuntRewardType> RewardDictionary
        {
            get
            {
                if (rewardDictionary == null)
                {
                    InitializeRewardDictionary();
                }
                return rewardDictionary;
            }
        }

        private void InitializeRewardDictionary()
        {
            rewardDictionary = new Dictionary<string, TreasureHuntRewardType>();
            rewardDictionary.Add("credits", TreasureHuntRewardType.credits);
            rewardDictionary.Add("crystals", TreasureHuntRewardType.crystals);
            rewardDictionary.Add("token.fragment", TreasureHuntRewardType.tokenFragment);
        }

        /// <summary>
        /// kind must not be null, since Dictionary.ContainsKey throws on a null key;
        /// "token.fragment" gives tokenFragment, and any unlisted string gives none.
        /// </summary>
        public TreasureHuntRewardType GetReward()
        {
            if (RewardDictionary.ContainsKey(kind))
            {
                return RewardDictionary[kind];
            }
            return TreasureHuntRewardType.none;
        }

    }

    public enum TreasureHuntRewardType
    {
        none,
        credits,
        crystals,
        tokenFragment
    }

}
