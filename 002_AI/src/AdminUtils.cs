/*
 * Sends account-changing admin requests for the logged-in player or a given ugid: blocks,
 * currencies, tokens, fragments, wearables, level, match results and forced ad completions. Most
 * currency, token, fragment, wearable and level helpers hand the Coroutine returned by u.Server to
 * RunCheat. RunCheat waits on it in this singleton's ExecuteCheat and then re-requests the player
 * record and tokens, so the client picks up the change. Block, match and ad helpers send their
 * request directly, with no refresh afterward.
 */
using Newtonsoft.Json;
using Daldatec;
using Daldatec.Catalog;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static AdManager;

public class AdminUtils : SingleMonoBehaviour<AdminUtils>
{
    /// <summary>
    /// Wraps one block id and quantity in a single-entry dictionary so it takes the same path as
    /// AddBlocks; e.g. AddBlock("x", 5) posts blocks={"x":5}.
    /// </summary>
    public static void AddBlock(string id, int qty)
    {
        var blocks = new Dictionary<string, int>();
        blocks.Add(id, qty);

        AddBlocks(blocks);
    }

    public static void AddBlocks(Dictionary<string, int> blocks)
    {
        // Newtonsoft writes the dictionary as a JSON object keyed by block id, e.g. {"a":2,"b":1},
        // which becomes the form field "blocks".
        string blocksJson = JsonConvert.SerializeObject(blocks);

        var myPostData = new WWWForm();
        myPostData.AddField("blocks", blocksJson);

        // The path always uses the logged-in user's ugid; unlike the currency helpers, this method
        // takes no ugid parameter.
        u.Server.Send<AdminPOST>($"player/{LoginManager.user.ugid}/blocks/give", myPostData, null, null, false);
    }

    /// <summary>
    /// Each currency helper picks the currency name and "add" or "remove" and leaves the request to
    /// u.Server.ModifyCurrency; RunCheat then refreshes the player once that request finishes.
    /// </summary>
    public static void AddCredits(int amount, int ugid = -1)
    {
        RunCheat(u.Server.ModifyCurrency("credit", "add", amount, ugid));
    }

    public static void RemoveCredits(int amount, int ugid = -1)
    {
        RunCheat(u.Server.ModifyCurrency("credit", "remove", amount, ugid));
    }

    public static void AddCrystal(int amount, int ugid = -1)
    {
        RunCheat(u.Server.ModifyCurrency("crystal", "add", amount, ugid));
    }

    public static void RemoveCrystal(int amount, int ugid = -1)
    {
        RunCheat(u.Server.ModifyCurrency("crystal", "remove", amount, ugid));
    }

    /// <summary>
    /// Returns the RunCheat coroutine, so a caller can yield on it and resume only after the token
    /// request has finished and the refresh has been issued.
    /// </summary>
    public static Coroutine AddToken(int tokenKind, int ugid = -1)
    {
        return RunCheat(u.Server.ModifyTokens(tokenKind, ugid));
    }

    /// <summary>
    /// Token kind numbers used by these wrappers: 1 bronze, 2 silver, 3 gold, 4 basic, 5 treasure.
    /// </summary>
    public static Coroutine AddBronzeToken(int ugid = -1)
    {
        return AddToken(1, ugid);
    }

    public static Coroutine AddSilverToken(int ugid = -1)
    {
        return AddToken(2, ugid);
    }

    public static Coroutine AddGoldToken(int ugid = -1)
    {
        return AddToken(3, ugid);
    }

    public static Coroutine AddBasicToken(int ugid = -1)
    {
        return AddToken(4, ugid);
    }

    public static Coroutine AddTreasureToken(int ugid = -1)
    {
        return AddToken(5, ugid);
    }

    /// <summary>
    /// Starts three independent RunCheat coroutines, for kinds 1, 2 and 3, and returns none of
    /// them; each one issues its own refresh.
    /// </summary>
    public static void AddAllTokens(int ugid = -1)
    {
        RunCheat(u.Server.ModifyTokens(1, ugid));
        RunCheat(u.Server.ModifyTokens(2, ugid));
        RunCheat(u.Server.ModifyTokens(3, ugid));
    }

    public static void AddFragments(int part_id, int amount, int ugid = -1)
    {
        RunCheat(u.Server.ModifyFragments(part_id, "add", amount, ugid));
    }

    public static void RemoveFragments(int part_id, int amount, int ugid = -1)
    {
        RunCheat(u.Server.ModifyFragments(part_id, "remove", amount, ugid));
    }

    public static void UnlockWearable(int variant_id, int ugid = -1)
    {
        RunCheat(u.Server.ModifyWearables(variant_id, ugid));
    }

    /// <summary>
    /// Unlocks only the item's default variant, by its id.
    /// </summary>
    public static void UnlockWearableDefault(AvatarItemData itemData, int ugid = -1)
    {
        RunCheat(u.Server.ModifyWearables(itemData.LookupData.DefaultVariant.id, ugid));
    }

    /// <summary>
    /// Requests every populated variant slot of the item by id.
    /// </summary>
    public static void UnlockWearableVariants(AvatarItemData itemData, int ugid = -1)
    {
        for (int i = 0; i < itemData.LookupData.Variants.Length; i++)
        {
            // Null slots and slots with id 0 are logged and skipped rather than sent.
            if (itemData.LookupData.Variants[i] == null || itemData.LookupData.Variants[i].id == 0)
            {
                Debug.LogWarning($"No trait variant for '{itemData.name}' at index '{i}'!");
                continue;
            }

            u.Server.ModifyWearables(itemData.LookupData.Variants[i].id, ugid);
        }
    }

    /// <summary>
    /// The fake flag is passed on as the string "true" or "false" rather than as a bool.
    /// </summary>
    public static void SetLevel(int level, bool fake, int ugid = -1)
    {
        RunCheat(u.Server.ModifyLevel(level, fake ? "true" : "false", ugid));
    }

    #region Match Record Editing
    /// <summary>
    /// Both match helpers need PlayerCharacter.localInstance to be set, or the call throws
    /// NullReferenceException; the outcome is reported through that player's CmdFinished.
    /// </summary>
    public static void AddMatchWin()
    {
        PlayerCharacter.localInstance.CmdFinished(FinishedSelection.teamWon);
    }

    public static void AddMatchLoss()
    {
        PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneLost);
    }

    #endregion endof Match Record Editing

    /// <summary>
    /// DynamicAd force
    /// </summary>
    public static void ForceCompleteDynamicAd(AdKind adKind)
    {
        // The query carries the current ugid, the AdKind enum name, a fresh ShortGuid as event_id
        // so every call is a distinct event, and a fixed item name.
        var ugid = LoginManager.ugid.ToString();
        var kind = adKind.ToString();
        var id = ShortGuid.NewGuid().ToString();
        var item = "dynamic_ad_spot";

        // Example with ugid 42: player/42/ad?custom_ugid=42&custom_kind=<AdKind
        // name>&event_id=<new id>&item_name=dynamic_ad_spot.
        var end_point = $"player/{LoginManager.ugid}/ad?custom_ugid={ugid}&custom_kind={kind}&event_id={id}" + "&item_name=" + item;

        Debug.LogError("Force endpoint, : " + end_point);

        // Sent as a GET typed as AdminGET; the response callback ignores the result.
        u.Server.Send<AdminGET>(end_point, (dummyy) => { }, null, false);
    }

    /// <summary>
    /// staticad force
    /// </summary>
    public static void ForceCompleteStaticAd(AdKind adKind)
    {
        var ugid = LoginManager.ugid.ToString();
        var kind = adKind.ToString();
        var id = ShortGuid.NewGuid().ToString();
        var item = "static_ad_spot";

        // Unlike the dynamic variant, the path is admin/player/ad and the player appears only as
        // the custom_ugid query value.
        var end_point = "admin/player/ad?custom_ugid=" + ugid + "&custom_kind=" + kind + "&event_id=" + id + "&item_name=" + item;

        Debug.LogError("Force endpoint, : " + end_point);

        u.Server.Send<AdminGET>(end_point, (dummyy) => { }, null, false);
    }

    /// <summary>
    /// DEV: timer reset of specific reroll timer
    /// </summary>
    public static void ResetTokenTimer()
    {
        // Passes 1 to TokenTimerReset and refreshes the player record and tokens once that request
        // completes.
        RunCheat(u.Server.TokenTimerReset(1));
    }

    static void RunOnFinish()
    {
        u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
    }

    /// <summary>
    /// Starts ExecuteCheat on the singleton instance and returns that coroutine; Unity stops it if
    /// the instance's object is destroyed.
    /// </summary>
    static Coroutine RunCheat(Coroutine waitOnCheat)
    {
        return instance.StartCoroutine(instance.ExecuteCheat(waitOnCheat));
    }

    IEnumerator ExecuteCheat(Coroutine waitOnCheat)
    {
        // Yielding a Coroutine suspends until it ends, so the refresh is requested only after the
        // change request has finished.
        yield return waitOnCheat;

        // Refetches the player record and then the tokens, passing u.Server's own refresh handlers
        // as callbacks; neither call is awaited, so this coroutine ends as soon as both have been
        // issued.
        u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
        u.Server.GetPlayerTokens(u.Server.Refresh);
    }

    public static bool ownAllItems;
}
