/*
 * Game tuning and account settings, each bound by a JsonProperty to a dotted key in a settings
 * JSON object read with Newtonsoft.Json. The values cover player hit points, starting currencies,
 * camera and movement tuning, vending limits, block stats and reward tables. Some values are
 * public fields and others are properties over private backing fields. Because this is a struct,
 * copying it copies the fields, but the dictionaries and array inside are shared by reference.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct SettingsRecord
{
    [JsonProperty(PropertyName = "PLAYER.HP")]
    public int hpBase;

    [JsonProperty(PropertyName = "PLAYER.HP.LEVEL")]
    public int hpPerLevel;

    /// <summary>
    /// The private backing fields carry no attribute, and Newtonsoft ignores private members by
    /// default, so each key maps only through the attributed property.
    /// </summary>
    private int _StartingCurrency_Credits;
    [JsonProperty(PropertyName = "ACCOUNT.CREATION.STARTING_CREDITS")]
    public int startingCredits
    { get { return _StartingCurrency_Credits; } set { _StartingCurrency_Credits = value; } }

    private int _StartingCurrency_Crystals;
    [JsonProperty(PropertyName = "ACCOUNT.CREATION.STARTING_CRYSTALS")]
    public int startingCrystals
    { get { return _StartingCurrency_Crystals; } set { _StartingCurrency_Crystals = value; } }

    /// <summary>
    /// Rank bonuses are fixed in code at 200, 100 and 50 credits and have no setter, so the
    /// settings JSON cannot change them.
    /// </summary>
    public int bonusRank1Credits { get { return 200; } }
    public int bonusRank2Credits { get { return 100; } }
    public int bonusRank3Credits { get { return 50; } }

    [JsonProperty(PropertyName = "GADGET.PIP.PRICE.SKU")]
    public int gadgetPipPriceSku;

    private bool _DeathCamControl;
    [JsonProperty(PropertyName = "CAMERA.DEATHCAM_CONTROL")]
    public bool deathCamControl { get { return _DeathCamControl; } set { _DeathCamControl = value; } }

    private float _MovementAcceleration;
    [JsonProperty(PropertyName = "MOVEMENT.ACCELERATION")]
    public float movementAcceleration { get { return _MovementAcceleration; } set { _MovementAcceleration = value; } }

    private float _Movement_BaddieSpeedGain;
    [JsonProperty(PropertyName = "MOVEMENT.BADDIE_SPEED_GAIN")]
    public float baddieSpeedGain { get { return _Movement_BaddieSpeedGain; } set { _Movement_BaddieSpeedGain = value; } }

    private float _MovementDeceleration;
    [JsonProperty(PropertyName = "MOVEMENT.DECELERATION")]
    public float movementDeceleration { get { return _MovementDeceleration; } set { _MovementDeceleration = value; } }

    private float _MovementJetpackSpeed;
    [JsonProperty(PropertyName = "MOVEMENT.JETPACK_SPEED")]
    public float movementJetpackSpeed { get { return _MovementJetpackSpeed; } set { _MovementJetpackSpeed = value; } }

    private float _MovementSpeed;
    [JsonProperty(PropertyName = "MOVEMENT.SPEED")]
    public float movementSpeed { get { return _MovementSpeed; } set { _MovementSpeed = value; } }

    /// <summary>
    /// Kept as the raw string from the settings; nothing here parses it.
    /// </summary>
    private string _LeaderboardRolloverTime;
    [JsonProperty(PropertyName = "LEADERBOARDS.ROLLOVER.DAY")]
    public string leaderboardRolloverTime { get { return _LeaderboardRolloverTime; } set { _LeaderboardRolloverTime = value; } }

    /// <summary>
    /// Maps a block key to a starting count. It stays null when the key is missing from the JSON.
    /// </summary>
    [JsonProperty(PropertyName = "GIZMO.STARTING.BLOCKS")]
    public Dictionary<string, int> gizmoStartingBlocks;

    [JsonProperty(PropertyName = "MATCH.END.AD.REWARDS.MULTIPLIER.PERCENT")]
    public int matchEndAdRewardPercentage;

    /// <summary>
    /// Base stats, one record per entry in the settings array.
    /// </summary>
    [JsonProperty(PropertyName = "BLOCKS.BASE_STATS")]
    public BlockStatRecord[] blocksBaseStats;

    private int _VendPouchMaxCount;
    [JsonProperty(PropertyName = "VENDING.POUCH_MAX_COUNT")]
    public int vendingPouchMaxCount { get { return this._VendPouchMaxCount; } set { this._VendPouchMaxCount = value; } }

    private int _VendingRechargeMaxActive;
    [JsonProperty(PropertyName = "VENDING.RECHARGE_MAX_ACTIVE")]
    public int vendingRechargeMaxActive { get { return _VendingRechargeMaxActive; } set { _VendingRechargeMaxActive = value; } }

    private int _VendingRechargeRefreshTime;
    [JsonProperty(PropertyName = "VENDING.RECHARGE_RECHARGE_DURATION")]
    public int vendingRechargeDuration { get { return _VendingRechargeRefreshTime; } set { _VendingRechargeRefreshTime = value; } }

    /// <summary>
    /// Newtonsoft turns the JSON object's property names into int keys, and the SortedDictionary
    /// then enumerates rewards in ascending key order.
    /// </summary>
    [JsonProperty(PropertyName = "MATCH.END.XP.REWARDS")]
    public SortedDictionary<int, StaticRewardRecord> xpRewards;

    /// <summary>
    /// Keys are strings, so they sort as text rather than numbers, e.g. "10" comes before "2".
    /// </summary>
    [JsonProperty(PropertyName = "DAILY.QUEST.MAX.DISMISS")]
    public SortedDictionary<string, int> levelDismissalQuantities;
}
