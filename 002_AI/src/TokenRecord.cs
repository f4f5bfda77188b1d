/*
 * Keeps the player's token holdings as a static array of records (type id, quantity, fragments)
 * and answers lookups, counts and treasure-claim checks against it. Set replaces that array. It
 * compares the incoming records with the previous ones, which come first from a per-player
 * PlayerPrefs snapshot and later from the in-memory array. It flags currencies whose token count
 * rose, saves the old snapshot, and pushes counts to the marketplace and inventory UI. Spending a
 * token bumps an in-memory per-type counter, lowers the matching quantity, re-runs Set and logs an
 * analytics event. TokenCounts is a per-type count table built from a record array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvviNex;
using UnityEngine;

[System.Serializable]
public partial class TokenRecord
{
    public static TokenRecord[] startupCache;
    public static TokenRecord[] previousAll;
    /// <summary>
    /// Current holdings, which most static queries read. GetToken and
    /// GetTokenIfQuantityIsGreaterThanZero iterate it without a null check, so it must be set
    /// before they are called.
    /// </summary>
    public static TokenRecord[] all;

    /// <summary>
    /// Record ids are cast to this enum without validation, so an id with no named member, such as
    /// 11, still becomes a Type value.
    /// </summary>
    public enum Type
    {
        none = 0,
        bronze = 1,
        silver = 2,
        gold = 3,
        basic = 4,
        treasure = 5,
        forceFactorCommon = 6, 
        forceFactorUncommon = 7,
        findersFallsCommon = 8, 
        findersFallsUncommon = 9, 
        findersFallsRare = 10,
        epic = 35
    }

    /// <summary>
    /// Spent counter per type, created lazily by TokensSpentDictionary with a zero for every type
    /// except none.
    /// </summary>
    static Dictionary<TokenRecord.Type, int> tokensSpentDictionary;
    public static int BronzeSpent { get { return GetTokenTypeSpent(TokenRecord.Type.bronze); } }
    public static int SilverSpent { get { return GetTokenTypeSpent(TokenRecord.Type.silver); } }
    public static int GoldSpent { get { return GetTokenTypeSpent(TokenRecord.Type.gold); } }
    public static int BasicSpent { get { return GetTokenTypeSpent(TokenRecord.Type.basic); } }
    public static int TreasureSpent { get { return GetTokenTypeSpent(TokenRecord.Type.treasure); } }
    public static int TotalCount { get { return CountAll(); } }

    [SerializeField]
    public int token = 0;
    [SerializeField]
    public int fragments = 0;
    [SerializeField]
    public int quantity = 0;

    public const int FragmentsCountToClaimTreasureToken = 6;

    const string PREV_TOKEN_COUNT = "prevTokenCount";

    public bool IsAcceptedType { get { return tokenType.IsEqualToOneOfThese(TokenRecord.Type.treasure, TokenRecord.Type.forceFactorCommon,
        TokenRecord.Type.forceFactorUncommon, TokenRecord.Type.findersFallsCommon, TokenRecord.Type.findersFallsUncommon, TokenRecord.Type.findersFallsRare
        );
    } }

    public static Dictionary<TokenRecord.Type, int> TokensSpentDictionary
    {
        get
        {
            if (tokensSpentDictionary == null || tokensSpentDictionary == null) { InitializeTokensSpentDictionary(); }

            return tokensSpentDictionary;
        }
    }

    static void InitializeTokensSpentDictionary()
    {
        tokensSpentDictionary = new Dictionary<TokenRecord.Type, int>();

        // Enum.GetValues is sorted by value, so index 0 is none, and the index filter x > 0 drops
        // it. As a result none is untracked: GetTokenTypeSpent returns 0 for it and
        // IncrementTokenTypeSpent ignores it.
        var tokenTypes = Enum.GetValues(typeof(TokenRecord.Type)).Cast<TokenRecord.Type>().Where((n, x) => x > 0).ToList<TokenRecord.Type>();
        tokenTypes.ForEach((tokenType) =>
        {
            if (!tokensSpentDictionary.ContainsKey(tokenType))
            {
                tokensSpentDictionary.Add(tokenType, 0);
            }
        });
    }

    public static int GetTokenTypeSpent(TokenRecord.Type type)
    {
        if (TokensSpentDictionary.ContainsKey(type))
        {
            return TokensSpentDictionary[type];
        }

        return 0;
    }

    /// <summary>
    /// Only types present in the spent table are handled. The order is: bump the counter, lower the
    /// matching record's quantity (which re-runs Set), then log.
    /// </summary>
    public static void IncrementTokenTypeSpent(TokenRecord.Type type)
    {
        if (TokensSpentDictionary.ContainsKey(type))
        {
            TokensSpentDictionary[type] += 1;

            DecrementTokenTypeCount(type);
            LogTokenSpentMessage(type);
        }
    }

    /// <summary>
    /// Lowers quantity on the first record with this id only, then passes the same array to Set so
    /// the marketplace and inventory refresh. Quantity is not clamped, so a record at 0 becomes -1.
    /// After Set's first call, old and new are the same objects, so no new-item alert is raised
    /// here.
    /// </summary>
    public static void DecrementTokenTypeCount(TokenRecord.Type type)
    {
        if (all == null) { return; }

        var count = all.Length;
        for (int i = 0; i < count; i++)
        {
            if (all[i].token == (int)type)
            {
                all[i].quantity--;
                Set(all);
                break;
            }
        }
    }

    /// <summary>
    /// Only gold and the ForceFactor and FindersFalls types send a named event. Bronze, silver,
    /// basic and treasure send nothing, and any other value, such as epic, sends a generic fallback
    /// event.
    /// </summary>
    static void LogTokenSpentMessage(TokenRecord.Type type)
    {
        switch (type)
        {
            case Type.bronze:
                break;
            case Type.silver:
                break;
            case Type.gold:
                UGen.GALogEvent("GoldTokenSpent");
                break;
            case Type.basic:
                break;
            case Type.treasure:
                break;
            case Type.forceFactorCommon:
                UGen.GALogEvent("FFToken1Spent");
                break;
            case Type.forceFactorUncommon:
                UGen.GALogEvent("FFToken2Spent");
                break;
            case Type.findersFallsCommon:
                UGen.GALogEvent("FindersToken1Spent");
                break;
            case Type.findersFallsUncommon:
                UGen.GALogEvent("FindersToken2Spent");
                break;
            case Type.findersFallsRare:
                UGen.GALogEvent("FindersToken3Spent");
                break;
            default:
                UGen.GALogEvent("?TkSpt");
                break;
        }
    }

    public static TokenCounts TokenCounts
    {
        get
        {
            // Basic, bronze, silver and gold records are filtered out before counting, so those
            // counts read 0 here. A null all yields an empty table via TokenCounts(null).
            var nonStableCoinTokens = all?.Where(t => t.tokenType.IsNotEqualToOneOfThese(TokenRecord.Type.basic, TokenRecord.Type.bronze, TokenRecord.Type.silver, TokenRecord.Type.gold)).ToArray();
            return new TokenCounts(nonStableCoinTokens);
        }
    }

    public TokenRecord() { }

    public TokenRecord(int _token, int _quantity, int _fragments)
    {
        token = _token;
        quantity = _quantity;
        fragments = _fragments;
    }

    public TokenRecord(Daldatec.PlayerToken t)
    {
        token = (int)t.Token;
        quantity = (int)t.Quantity;
        fragments = (int)t.Fragments;
    }

    public Type tokenType { get { return (Type)token; } }

    /// <summary>
    /// Returns the first record with this id, or null if none matches.
    /// </summary>
    public static TokenRecord GetToken(Type type)
    {
        foreach (TokenRecord _tr in all)
        {
            if (_tr.token == (int)type)
            {
                return _tr;
            }
        }
        return null;
    }

    public static TokenRecord GetTokenIfQuantityIsGreaterThanZero(Type type)
    {
        var typeId = (int)type;
        // FirstElement picks from only the records of this type whose quantity is above 0.
        return all.Where(tokenRecord => tokenRecord.token == typeId && tokenRecord.quantity > 0).FirstElement();
    }

    public static TokenRecord GetTreasureToken() { return GetToken(TokenRecord.Type.treasure); }

    public static int GetTreasureTokenFragmentsCount()
    {
        return GetToken(TokenRecord.Type.treasure)?.fragments ?? 0;
    }

    /// <summary>
    /// Example: 5 fragments gives false, 6 gives true.
    /// </summary>
    public static bool CanClaimTreasureToken() { return GetTreasureTokenFragmentsCount() >= FragmentsCountToClaimTreasureToken; }

    public static int CountFromType(TokenRecord.Type tokenType) { return CountFromType((int)tokenType); }
    /// <summary>
    /// Returns the first matching record's quantity, or 0 when all is null or no record matches.
    /// </summary>
    public static int CountFromType(int tokenType)
    {
        int count = 0;

        if (all == null) { return count; }

        foreach (TokenRecord _tr in all)
        {
            if (_tr.token == tokenType)
            {
                return _tr.quantity;
            }
        }
        return 0;
    }

    public static int FragmentCountFromType(TokenRecord.Type tokenType) { return FragmentCountFromType((int)tokenType); }
    public static int FragmentCountFromType(int tokenType)
    {
        if (all == null) { return 0; }

        foreach (TokenRecord _tr in all)
        {
            if (_tr.token == tokenType)
            {
               return _tr?.fragments ?? 0;
            }
        }

        return 0;
    }

    public static int CountBasic() { return CountFromType(TokenRecord.Type.basic); }
    public static int CountTreasure() { return CountFromType(TokenRecord.Type.treasure); }
    public static int CountBronze()   { return CountFromType(TokenRecord.Type.bronze); }
    public static int CountSilver()   { return CountFromType(TokenRecord.Type.silver); }
    public static int CountGold()     { return CountFromType(TokenRecord.Type.gold); }

    /// <summary>
    /// Sums quantities of every type except basic, bronze, silver and gold, including none and
    /// epic. Example: treasure 2, forceFactorCommon 3 and gold 5 give 5. The quantity != 0 test
    /// doesn't change the sum.
    /// </summary>
    public static int CountAll()
    {
        int count = 0;
        if (all == null) { return count; }

        count = all.Where(i => i.quantity != 0 && i.tokenType.IsNotEqualToOneOfThese(TokenRecord.Type.basic, TokenRecord.Type.bronze, TokenRecord.Type.silver, TokenRecord.Type.gold)).Sum(i => i.quantity);
        return count;
    }

    public static void SavePrefs()
    {
        SavePreviousTokenCount(all);
    }

    /// <summary>
    /// Writes a type to (quantity, fragments) snapshot under a key suffixed with the player's ugid,
    /// so each player keeps a separate baseline. If a type appears twice the first record wins, and
    /// null input saves an empty snapshot. PlayerPrefs.Save writes it out immediately.
    /// </summary>
    static void SavePreviousTokenCount(TokenRecord[] tokens)
    {
        Dictionary<TokenRecord.Type, Tuple<int, int>> prevTokenCount = new Dictionary<TokenRecord.Type, Tuple<int, int>>();
        if (tokens != null) { tokens.ForEach(t => { if (!prevTokenCount.ContainsKey(t.tokenType)){ prevTokenCount.Add(t.tokenType, new Tuple<int, int>(t.quantity, t.fragments)); } }); }

        PlayerPrefsX.SetDictionary<TokenRecord.Type, Tuple<int, int>>(PREV_TOKEN_COUNT + LoginManager.player.ugid, prevTokenCount);

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Null until Set first runs; after that it only marks that the stored baseline was loaded, and
    /// it is not refreshed.
    /// </summary>
    static Dictionary<TokenRecord.Type, Tuple<int, int>> previousTokenCount;
    public static void Set(TokenRecord[] _all)
    {
        // oldCache is the comparison baseline and must be captured before all is replaced below.
        List<TokenRecord> oldCache = new List<TokenRecord>();
        if (all != null) { oldCache = all.ToList(); }

        var newTokens = _all?.ToList() ?? new List<TokenRecord>();

        // On the first Set of a session the baseline comes from the saved snapshot, so tokens
        // gained since the last save get alerts. Later calls compare against the in-memory array
        // and save it as the new snapshot.
        if (previousTokenCount == null)
        {
            previousTokenCount = PlayerPrefsX.GetDictionary<TokenRecord.Type, Tuple<int, int>>(PREV_TOKEN_COUNT + LoginManager.player.ugid);
            oldCache = previousTokenCount.Select((t, index) => new TokenRecord((int)t.Key, t.Value.Item1, t.Value.Item2)).ToList();
        }
        else
        {
            SavePreviousTokenCount(oldCache.ToArray());
        }

        // Drops every incoming record whose type already existed with an equal or larger quantity,
        // leaving only new types and increases. Example: with old treasure 2, a new treasure 3
        // stays, while a new treasure 2 or 1 is dropped.
        newTokens.RemoveAll(x => oldCache.Any(y => y.token == x.token && y.quantity >= x.quantity));
        newTokens.ForEach(i =>
        {
            // The token id is cast directly to InventoryCurrencyType, so alerts rely on the two
            // sharing numeric values; records with no matching currency are skipped.
            var currencyData = CurrencyRecord.GetCurrencyByType((InventoryCurrencyType)i.token);

            if (currencyData != null)
            {
                if (i.quantity != 0)
                {
                    currencyData.IsNewAlert = true;
                }
            }
        });

        // This must precede the marketplace call, because the TokenCounts property reads all.
        all = _all;

        if (_all != null)
        {
            MarketplaceController.instance.SetTokens(TokenCounts);
        }
        else
        {
            MarketplaceController.instance.SetTokens(0);
        }

        InventoryManager.UpdateInventory(InventoryType.Currency);

        InventoryMenuController.instance?.UpdateNewAlerts();
    }

    public static void SetStartupCache(TokenRecord[] _all)
    {
        startupCache = _all;
    }
}

public struct TokenCounts
{
    /// <summary>
    /// When the struct is copied, the copy shares this dictionary by reference; use the
    /// TokenCounts(TokenCounts) constructor for an independent table.
    /// </summary>
    Dictionary<TokenRecord.Type, int> tokenTypeCountDictionary;

    public int BasicCount {
        get { return GetTypeCount(TokenRecord.Type.basic); }
        set { SetTypeCount(TokenRecord.Type.basic, value); }
    }
    public int BronzeCount
    {
        get { return GetTypeCount(TokenRecord.Type.bronze); }
        set { SetTypeCount(TokenRecord.Type.bronze, value); }
    }
    public int SilverCount
    {
        get { return GetTypeCount(TokenRecord.Type.silver); }
        set { SetTypeCount(TokenRecord.Type.silver, value); }
    }

    public int GoldCount
    {
        get { return GetTypeCount(TokenRecord.Type.gold); }
        set { SetTypeCount(TokenRecord.Type.gold, value); }
    }
    public int TreasureCount
    {
        get { return GetTypeCount(TokenRecord.Type.treasure); }
        set { SetTypeCount(TokenRecord.Type.treasure, value); }
    }

    /// <summary>
    /// Sums every entry, none and epic included.
    /// </summary>
    public int AllCount { get { return TokenTypeCountDictionary.Sum(x => x.Value); } }

    public int GetTypeCount(TokenRecord.Type type)
    {
        if (TokenTypeCountDictionary.ContainsKey(type))
        {
            return TokenTypeCountDictionary[type];
        }

        return 0;
    }

    /// <summary>
    /// Only overwrites existing keys and returns the amount; a missing key is not added and 0 is
    /// returned. On TokenCounts.Zero, whose table is empty, every setter does nothing and every
    /// getter returns 0.
    /// </summary>
    public int SetTypeCount(TokenRecord.Type type, int amount)
    {
        if (TokenTypeCountDictionary.ContainsKey(type))
        {
            return TokenTypeCountDictionary[type] = amount;
        }

        return 0;
    }

    public void Increment(TokenRecord.Type type)
    {
        if (TokenTypeCountDictionary.ContainsKey(type))
        {
            TokenTypeCountDictionary[type] += 1;
        }
    }

    public void Decrement(TokenRecord.Type type)
    {
        if (TokenTypeCountDictionary.ContainsKey(type))
        {
            TokenTypeCountDictionary[type] -= 1;
        }
    }

    /// <summary>
    /// Lazily builds the full table when the field is null, as in a default-constructed instance.
    /// </summary>
    public Dictionary<TokenRecord.Type, int> TokenTypeCountDictionary
    {
        get
        {
            if (tokenTypeCountDictionary == null || tokenTypeCountDictionary == null) { InitializeTokenTypeCountDictionary(); }

            return tokenTypeCountDictionary;
        }
    }

    /// <summary>
    /// Unlike the spent table, this one includes none. The Add calls go through the property, which
    /// doesn't re-initialize because the field is already non-null.
    /// </summary>
    void InitializeTokenTypeCountDictionary()
    {
        tokenTypeCountDictionary = new Dictionary<TokenRecord.Type, int>();

        var tokenTypes = Enum.GetValues(typeof(TokenRecord.Type)) as TokenRecord.Type[];
        var tokenTypesLength = tokenTypes.Length;
        for (int i = 0; i < tokenTypesLength; i++)
        {
            if (!TokenTypeCountDictionary.ContainsKey(tokenTypes[i]))
            {
                TokenTypeCountDictionary.Add(tokenTypes[i], 0);
            }
        }
    }

    /// <summary>
    /// Built with an empty table rather than the full one, so it holds no keys.
    /// </summary>
    public static TokenCounts Zero { get { return new TokenCounts(null); } }

    public TokenCounts(TokenRecord[] all)
    {
        if (all == null) 
        { 
            tokenTypeCountDictionary = new Dictionary<TokenRecord.Type, int>(); 
            return; 
        }

        // Assigning null first satisfies the struct rule that every field be set before members
        // are used. It also lets the first TokenTypeCountDictionary access build the full zeroed
        // table.
        tokenTypeCountDictionary = null;

        var length = all.Length;
        for (int i = 0; i < length; i++)
        {
            var tokenType = (TokenRecord.Type) all[i].token;
            // Ids outside the enum are skipped. If a type appears twice, the later record's
            // quantity overwrites the earlier one.
            if (TokenTypeCountDictionary.ContainsKey(tokenType))
            {
                TokenTypeCountDictionary[tokenType] = all[i].quantity;
            }
        }
    }

    public TokenCounts(TokenCounts tokenCounts)
    {
        // Copies entries into a new dictionary so changes on either copy don't affect the other.
        tokenTypeCountDictionary = new Dictionary<TokenRecord.Type, int>(tokenCounts.TokenTypeCountDictionary);
    }
}
