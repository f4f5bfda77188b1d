/*
 * Holds login reward calendars, streaks, settings, purchase yields and marketplace SKU replies.
 * Several records wrap private ints in nullable properties, so that assigning null falls back to a
 * default: 1 for id and quantity, and 0 for position and days_since. LoginCalendarResponse can
 * also be filled from a DailyTrack buffer whose rewards and ad reward arrive as JSON strings.
 * SpendTokenRecord classifies its kind string and looks up wearable item data on demand.
 */
using System;
using Daldatec;
using Daldatec.Catalog;
using UnityEngine;
using Newtonsoft.Json;

    
#region LoginRewards

public class ResendEmailResponse {}

public class RewardCalendarResponse
{
    public Track track;

    public class Track
    {
        public Track.Record[] records;

        public class Record
        {
            private string created_at;
            private string updated_at;
            public Rewards rewards;
            public int[] next;

            private int _id;
            /// <summary>
            /// Assigning null stores 1, so reading id never yields null.
            /// </summary>
            public int? id { get => _id; set => _id = value ?? 1; }

            private int _position;
            public int? position { get => _position; set => _position = value ?? 0; }

            private int _daysSince;
            public int? days_since { get => _daysSince; set => _daysSince = value ?? 0; }
            
            public class Rewards
            {
                public int[,] list;
            }
        }
    }
}

public class RewardCalendarStreakResponse
{
    public Streak streak;

    public class Streak
    {
        public Record[] records;

        public class Record
        {
            int id;
            string created_at;
            string updated_at;
            public int[] reward_skus;
            public int days;
            public int[] next;
            public int streak;
            int days_since;
        }
    }
}

/// <summary>
/// Can be built from JSON or from a Daldatec.DailyTrack buffer through the second constructor.
/// </summary>
public class LoginCalendarResponse
{
    private int _id;
    public int? id { get => _id; set => _id = value ?? 1; }

    public Rewards rewards;
    public int[] next;

    private int _position;
    public int? position { get => _position; set => _position = value ?? 0; }

    private int _daysSince;
    public int? days_since { get => _daysSince; set => _daysSince = value ?? 0; }

    public ItemPackageRecord ad_reward;

    public LoginCalendarResponse() {}
    /// <summary>
    /// Copies each field from the track: Id and each Next entry are cast to int, Next is copied
    /// element by element into a new array, null Position and DaysSince become 0, and the Rewards
    /// and AdReward strings are parsed as JSON.
    /// </summary>
    public LoginCalendarResponse(Daldatec.DailyTrack t)
    {
        this._id = (int)t.Id;
        this.rewards = JsonConvert.DeserializeObject<Rewards>(t.Rewards);
        this.next = new int[t.NextLength];
        for (int i = 0; i < next.Length; i++)
            this.next[i] = (int)t.Next(i);
        this._position = t.Position?.Value ?? 0;
        this._daysSince = t.DaysSince?.Value ?? 0;
        this.ad_reward = JsonConvert.DeserializeObject<ItemPackageRecord>(t.AdReward);
    }

    public class Rewards
    {
        public int[,] list;
    }
}
#endregion

#region Settings

[Serializable]
[ResponseGame]
public class SettingsResponse
{
    public SettingsRecord settings;
}

#endregion

[Serializable]
public class PurchaseYieldRecord
{
    public string kind;
    public string pkey;
    
    /// <summary>
    /// Starts at 1, and assigning null also stores 1, so Qty is 1 unless a real quantity was set.
    /// </summary>
    private int _quantity = 1;
    public int? quantity { get => _quantity; set => _quantity = value ?? 1; } 
    
    /// <summary>
    /// A null kind or pkey reads as an empty string.
    /// </summary>
    public string Kind => kind ?? "";
    public string Id => pkey ?? "";

    public int Qty => _quantity;
}


#region Marketplace

[ResponseGET]
[ResponseMarketplace]
public class SkuResponse
{
    public SkuRecord skuRecord;
}

[Serializable]
[ResponseGET]
[ResponseMarketplace]
public class SkusResponse
{
    public RecordArray<SkuRecord> skus;
}

[Serializable]
public class SpendTokenRecord
{
    /// <summary>
    /// Unknown shares None's value 0, so the two compare equal and cannot be told apart.
    /// </summary>
    public enum RewardType
    {
        None,
        Credits,
        Crystals,
        Wearable,
        Unknown = None,
    }

    public string kind;
    public string pkey;

    private AvatarItemLookupData avatarItemLookupData;

    public bool IsCurrencyCreditsReward => kind == "currency.credits";
    public bool IsWearablesReward => kind == "wearables.variant";
    public bool IsCurrencyCrystalsReward => kind == "currency.crystals";

    public RewardType CurrentRewardType => GetRewardType();

    /// <summary>
    /// Maps the exact kind strings currency.credits, currency.crystals and wearables.variant to
    /// their types; any other kind, including null, gives None.
    /// </summary>
    private RewardType GetRewardType()
    {
        if (IsCurrencyCreditsReward) 
            return RewardType.Credits;

        if (IsCurrencyCrystalsReward) 
            return RewardType.Crystals;

        if (IsWearablesReward) 
            return RewardType.Wearable;
        
        return RewardType.None;
    }

    public AvatarItemLookupData AvatarItemLookupData => GetAvatarItemData();
    
    /// <summary>
    /// Caches the lookup: while the stored data has no default variant and the kind is a wearable,
    /// it queries AvatarItemManager by pkey; a result that still lacks a default variant is queried
    /// again on the next read.
    /// </summary>
    private AvatarItemLookupData GetAvatarItemData()
    {
        if (avatarItemLookupData.DefaultVariant == null)
            if (IsWearablesReward)
                avatarItemLookupData = AvatarItemManager.GetItemByVariantId(pkey);
        
        return avatarItemLookupData;
    }

    public Sprite WearablesSprite => GetWearablesSprite();
    
    private Sprite GetWearablesSprite()
    {
        // Yields null when the looked-up data has no default variant.
        return AvatarItemLookupData.DefaultVariant?.rasterIcon;
    }

    public string WearablesName => GetWearablesName();

    private string GetWearablesName()
    {
        // A missing label reads as an empty string.
        return AvatarItemLookupData.Label ?? "";
    }

    public int quantity = -1;
}

#endregion
