/*
 * Drives a guestbook window for a player home in two modes, chosen in OnEnable by
 * NetworkManager.ownsLevel. In owner mode, GetGuestbook requests the home's entries.
 * GuestbookResponseAsync then waits for one profile lookup per listed owner before filling pooled
 * GuestbookVisitorElement rows, newest first. In visitor mode, GetVisitorGuestbook restores the
 * visitor's earlier entry from PlayerPrefs, and the emoji buttons feed AddEmoji and RemoveEmoji to
 * build a strip of at most emojiLimit emotes. Dismiss posts that strip through PostGuestbookEntry
 * before closing. The PlayerPrefs keys are the static prefixes plus pqId, and they hold the entry
 * id, the owner ugid and the time until which the entry may be updated instead of recreated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using u;
using EvviNex;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;

public class GuestbookMenuController : SingleWindow<GuestbookMenuController>
{
    #region UNITY INSPECTOR

    [SerializeField]
    TextMeshProUGUI guestbookTitle;

    [SerializeField]
    TextMeshProUGUI guestbookMenuOwner;

    [SerializeField]
    TextMeshProUGUI guestbookSubmitLabel;

    [SerializeField]
    Image guestbookOwnerPortrait;

    [Space]
    [SerializeField]
    GameObject visitorListLabelGroup;

    [SerializeField]
    GameObject noVisitorsLabelGroup;

    [Space]
    [SerializeField]
    GameObject visitorGuestbook;

    [SerializeField]
    GameObject ownerGuestBook;

    [Space]
    [SerializeField]
    Image[] emojiStrip;

    [SerializeField]
    GuestbookEmojiElement[] emojiButtons;

    [Space]
    [SerializeField]
    Transform visitorListParent;

    [SerializeField]
    GuestbookVisitorElement visitorElementPrefab;
    #endregion

    #region PRIVATE MEMBERS

    /// <summary>
    /// Maximum emotes in a visitor's strip; AddEmoji refuses more and disables the unchosen buttons
    /// once it is reached.
    /// </summary>
    const int emojiLimit = 4;
    int emojiCount;
    /// <summary>
    /// Maps each chosen Emote to the strip Image showing it. It stores the Image itself rather than
    /// a slot number, so SortEmojiStrip can reorder emojiStrip without invalidating entries, and
    /// RemoveEmoji recovers the slot by searching for that Image.
    /// </summary>
    Dictionary<Emote, Image> emojiMap = new Dictionary<Emote, Image>();

    /// <summary>
    /// Number of rows InitializePool creates, and also the most entries GuestbookResponseAsync
    /// displays from one response.
    /// </summary>
    const int startingPoolSize = 20;
    /// <summary>
    /// Hidden rows ready for reuse; AddGuestbookEntry pops from here and ResetPool returns rows
    /// here.
    /// </summary>
    Stack<GuestbookVisitorElement> inactivePool = new Stack<GuestbookVisitorElement>();
    Stack<GuestbookVisitorElement> activePool = new Stack<GuestbookVisitorElement>();
    List<GuestbookData> guestbookCache = new List<GuestbookData>();

    /// <summary>
    /// Home owner's ugid used in the entry URLs; -1 until it is set from PlayerPrefs, an entry
    /// response or the owner list.
    /// </summary>
    int ownerUgid = -1;

    /// <summary>
    /// pqId of the home shown last time; GetVisitorGuestbook compares against it to skip refetching
    /// the stored entry when the window reopens on the same home.
    /// </summary>
    int currentHomeBase;
    int currentTime;
    string currentGuestbookEntry = "";
    /// <summary>
    /// Seconds added to the post time to form the stored deadline. Before that deadline a new post
    /// updates the stored entry; after it a fresh entry is created.
    /// </summary>
    int waitTime = 1.HoursToSeconds();
    int ownerCount;
    #endregion

    #region PUBLIC PROPERTIES
    EmojiDataCollection collection { get => SingleMonoBehaviour<DataCollectionManager>.instance.EmojiData;}
    public int EmojiCount { get => emojiCount; }
    /// <summary>
    /// Negated id of the active save, used both in server URLs and as the PlayerPrefs key suffix.
    /// </summary>
    int pqId { get => -SaveLoadManager.active.id; }
    #endregion

    #region PUBLIC METHODS

    public void GetGuestbook()
    {
        currentHomeBase = pqId;

        u.Server.Send<GuestbookEntriesResponse>(
            $"player/{LoginManager.ugid}/home/{pqId}/guestbook",
            GuestbookResponse, NoGuestbookEntries, false);
    }
    public void GetVisitorGuestbook()
    {
        // Current Unix time in seconds, compared with the stored deadline; a missing key reads as
        // 0, so a home never posted to counts as expired.
        int timestamp = (int)(DateTime.Now.ToUniversalTime() - new DateTime(1970, 01, 01)).TotalSeconds;
        int visitTimestamp = PlayerPrefs.GetInt(guestbookPPTimestamp + pqId, 0);

        currentGuestbookEntry = PlayerPrefs.GetString(guestbookPPKey + pqId);
        ownerUgid = PlayerPrefs.GetInt(guestbookPPIdKey + pqId, -1);

        // Past the deadline the old entry is forgotten and the next post creates a new one. Within
        // it, the stored entry is fetched again only when the home differs from the last one
        // shown, so reopening on the same home keeps the strip as the visitor left it.
        if (timestamp > visitTimestamp)
        {
            ResetGuestbook();
            currentGuestbookEntry = "";
        }
        else
        {
            if(currentHomeBase != pqId)
            {
                ResetGuestbook();
                u.Server.Send<GuestbookEntryResponseGET>(
                    $"player/{ownerUgid}/home/{pqId}/guestbook/{currentGuestbookEntry}",
                    VisitorGuestbookResponse, NoVisitorEntry, false);
            }
        }

        currentHomeBase = pqId;

        // The label tells the visitor whether Dismiss will create or update; after an expiry reset
        // currentGuestbookEntry is empty, so it reads SUBMIT.
        if(currentGuestbookEntry.IsNullOrEmpty())
            guestbookSubmitLabel.SetText("SUBMIT");
        else
            guestbookSubmitLabel.SetText("UPDATE");
    }
    void GuestbookResponse(GuestbookEntriesResponse response) => StartCoroutine(GuestbookResponseAsync(response)); 

    /// <summary>
    /// Rebuilds the visitor's strip from the fetched entry by selecting the matching emoji buttons,
    /// and records the entry's player as ownerUgid for the later update URL.
    /// </summary>
    void VisitorGuestbookResponse(GuestbookEntryResponseGET response)
    {
        //Parse response
        var id = response.entry.id;
        int player = response.entry.player;
        var home = response.entry.home;
        string[] emojis = response.entry.emojis;

        ownerUgid = player;

        string entryText = "";
        foreach(string alias in emojis)
            entryText += alias + " ";

        // Aliases with no guestbook emoji data are dropped here, so only known emotes get
        // selected.
        Emote[] emoteEnums = GetEmojisFromStringArray(emojis);
        for (int i = 0; i < emoteEnums.Length; i++)
            SelectEmojiButton(emoteEnums[i]);
    }
    /// <summary>
    /// Selects only the first button whose EmojiType matches; if none match, nothing happens.
    /// </summary>
    void SelectEmojiButton(Emote emojiType)
    {
        for (int i = 0; i < emojiButtons.Length; i++)
        {
            if (emojiButtons[i].EmojiType == emojiType)
            {
                emojiButtons[i].UE_SelectEmoji();
                return;
            }
        }
    }
    void NoVisitorEntry(ErrorMap errorMap) { }

    IEnumerator GuestbookResponseAsync(GuestbookEntriesResponse response)
    {
        ResetPool();
        guestbookCache.Clear();

        Dictionary<int, VisitorData> basicPlayerData = new Dictionary<int, VisitorData>();

        if (!response.owners.IsNullOrEmpty())
        {
            // ownerCount counts the pending ProfileData.Get callbacks. Each callback decrements
            // it, and the loop below yields one frame at a time until it reaches zero, so rows are
            // built only after every owner's name and portrait URL are known.
            ownerCount = response.owners.Length;
            for (int i = 0; i < response.owners.Length; i++)
            {
                var ownerData = response.owners[i];

                var playerUGID = ownerData.ugid;
                var playerName = ownerData.name;
                // After the loop, ownerUgid holds the last owner's ugid.
                ownerUgid = playerUGID;

                ProfileData.Get(playerUGID, (data) =>
                {
                    basicPlayerData.Add(playerUGID, new VisitorData(playerName, data.avatarImageUrl));
                    ownerCount--;
                });
            }
        }
        while (ownerCount > 0)
        {
            yield return null;
        }
        if (response.entries != null && !response.entries.IsNullOrEmpty())
        {
            // Walks entries backward from the end and shows at most startingPoolSize of them; with
            // 25 entries it reads indices 24 down to 5. Entries whose player is not in the owner
            // list have no VisitorData and are skipped.
            int poolSize = Mathf.Min(response.entries.Length, startingPoolSize);
            for (int i = 0; i < poolSize; i++)
            {
                int index = response.entries.Length - i - 1;

                var entry = response.entries[index];

                if(basicPlayerData.ContainsKey(entry.player))
                {
                    VisitorData visitor = basicPlayerData[entry.player];

                    GuestbookData newGBEntry = new GuestbookData(visitor, entry.Timestamp, entry.emojis);
                    guestbookCache.Add(newGBEntry);
                    AddGuestbookEntry(newGBEntry);
                }
            }
        }
        //set visitor list disabled if there are no visitors
        visitorListLabelGroup.SetActive(activePool.Count > 0);
        noVisitorsLabelGroup.SetActive((activePool.Count < 1));
    }

    /// <summary>
    /// Creates when there is no stored entry id or the deadline has passed; otherwise it updates
    /// the entry id it holds.
    /// </summary>
    void PostGuestbookEntry()
    {
        int timestamp = (int)(DateTime.Now.ToUniversalTime() - new DateTime(1970, 01, 01)).TotalSeconds;
        int visitTimestamp = PlayerPrefs.GetInt(guestbookPPTimestamp + pqId, 0);
        //post if no visit was made before
        if (currentGuestbookEntry.IsNullOrEmpty() || timestamp > visitTimestamp)
        {
            CreateGuestbookEntry();
        }
        else
        {
            UpdateGuestbookEntry();
        }
    }

    /// <summary>
    /// Posts the strip's server names with an empty message. On success it saves the returned entry
    /// id, the owner ugid and a new deadline of now plus waitTime under this home's keys.
    /// </summary>
    void CreateGuestbookEntry()
    {
        u.Server.Send<GuestbookEntryResponse>(
            $"player/{ownerUgid}/home/{pqId}/guestbook", UGen.Form(
                                                        "message", "",
                                                        "emoji", GetEmojisFromMap()),
                (ge) =>
                {
                    int myTimestamp = (int)(DateTime.Now.ToUniversalTime() - new DateTime(1970, 01, 01)).TotalSeconds;

                    currentGuestbookEntry = ge.entry.id;
                    PlayerPrefs.SetInt(guestbookPPTimestamp + pqId, myTimestamp + waitTime);
                    PlayerPrefs.SetString(guestbookPPKey + pqId, currentGuestbookEntry);
                    PlayerPrefs.SetInt(guestbookPPIdKey + pqId, ownerUgid);
                });
    }
    /// <summary>
    /// Uses the same form and success handling as CreateGuestbookEntry, posted to the existing
    /// entry's update URL, so each update pushes the deadline out again; if waitTime were 3600, an
    /// update at Unix time 1,000,000 would store 1,003,600.
    /// </summary>
    void UpdateGuestbookEntry()
    {
        WWWForm form = UGen.Form(
                "message", "",
                "emoji", GetEmojisFromMap());
        u.Server.Send<GuestbookEntryResponse>(
            $"player/{ownerUgid}/home/{pqId}/guestbook/{currentGuestbookEntry}/update", form,
                (ge) =>
                {
                    int myTimestamp = (int)(DateTime.Now.ToUniversalTime() - new DateTime(1970, 01, 01)).TotalSeconds;

                    currentGuestbookEntry = ge.entry.id;
                    PlayerPrefs.SetInt(guestbookPPTimestamp + pqId, myTimestamp + waitTime);
                    PlayerPrefs.SetString(guestbookPPKey + pqId, currentGuestbookEntry);
                    PlayerPrefs.SetInt(guestbookPPIdKey + pqId, ownerUgid);
                });
    }
    /// <summary>
    /// Converts the chosen emotes to server names; emotes without guestbook emoji data are left out
    /// of the form.
    /// </summary>
    string[] GetEmojisFromMap()
    {
        List<string> entry = new List<string>();

        foreach(KeyValuePair<Emote, Image> kvp in emojiMap)
        {
            EmojiData emojiData = collection.GetGuestbookEmojiData(kvp.Key);
            if (emojiData == null)
                continue;
            entry.Add(emojiData.ServerName);
        }

        return entry.ToArray();
    }
    /// <summary>
    /// Inverse of GetEmojisFromMap: turns server aliases into Emote values and skips unknown ones.
    /// </summary>
    Emote[] GetEmojisFromStringArray(string[] emojis)
    {
        List<Emote> values = new List<Emote>();

        for(int i = 0; i < emojis.Length; i ++)
        {
            EmojiData emojiData = collection.GetGuestbookEmojiData(emojis[i]);
            if (emojiData == null)
                continue;
            values.Add(emojiData.Type);
        }

        return values.ToArray();
    }

    void NoGuestbookEntries(ErrorMap errorMap)
    {
        visitorListLabelGroup.SetActive(false);
        noVisitorsLabelGroup.SetActive(true);
    }

    void AddTestEntry(params string[] emojis)
    {
        string imageURL = PlayerCharacter.localInstance.playerAvatar.CharacterPortraitURL;

        if (emojis == null || emojis.Length < 1)
            emojis = new string[] { "happy", "sad" };

        GuestbookData data = new GuestbookData(new VisitorData("Person's name", imageURL), DateTime.Today.ToString(), emojis);
        AddGuestbookEntry(data);
    }

    /// <summary>
    /// Takes a row from inactivePool, instantiating one if the pool is empty, fills it and moves it
    /// to activePool, so the list can grow past startingPoolSize rows.
    /// </summary>
    GuestbookVisitorElement AddGuestbookEntry(GuestbookData _data)
    {
        if (inactivePool.Count < 1)
            CreateNewElement();

        GuestbookVisitorElement element = inactivePool.Pop();
        element.Populate(_data);

        activePool.Push(element);
        element.gameObject.SetActive(true);
        return element;
    }

    void CreateNewElement()
    {
        GameObject newObj = UnityEngine.Object.Instantiate(visitorElementPrefab.gameObject, visitorListParent);
        inactivePool.Push(newObj.GetComponent<GuestbookVisitorElement>());

        newObj.SetActive(false);
    }
    /// <summary>
    /// Hides every active row and returns it to inactivePool without destroying it, so the next
    /// response reuses the same objects.
    /// </summary>
    void ResetPool()
    {
        while (activePool.Count > 0)
        {
            activePool.Peek().gameObject.SetActive(false);
            inactivePool.Push(activePool.Pop());
        }
        activePool.Clear();
    }
    void CleanVisitorElements()
    {
        while (inactivePool.Count > 0)
        {
            UnityEngine.Object.Destroy(inactivePool.Pop().gameObject);
        }
        inactivePool.Clear();
        activePool.Clear();
    }
    #endregion

    #region Emoji Strip Methods
    /// <summary>
    /// Shows the icons for _emojis in strip order, one per slot, stopping at whichever of the two
    /// arrays ends first.
    /// </summary>
    public void SetEmojis(Emote[] _emojis)
    {
        var i = 0;
        for (; i < emojiStrip.Length; i++)
        {
            if (i >= _emojis.Length)
                return;

            var emoji = collection.GetGuestbookEmojiData(_emojis[i]).IconSprite;

            emojiStrip[i].gameObject.SetActive(true);
            emojiStrip[i].sprite = emoji;
        }

        emojiCount = i;
    }
    /// <summary>
    /// Receives the pressed button. On the first emote the other buttons are set inactive, the
    /// emote takes the strip slot at index emojiCount, and reaching emojiLimit disables the
    /// remaining inactive buttons. Duplicates and additions past the limit are ignored.
    /// </summary>
    public void AddEmoji(GuestbookEmojiElement _element, Emote _emoji)
    {
        //cap emoji count at emojiLimit
        if (emojiCount >= emojiLimit)
            return;

        //dont show the same emojis
        if (emojiMap.ContainsKey(_emoji))
            return;

        if(emojiCount == 0)
            SetAllButtonsInactive(_element);

        Sprite emoji = collection.GetGuestbookEmojiData(_emoji).IconSprite;

        emojiMap.Add(_emoji, emojiStrip[emojiCount]);
        emojiStrip[emojiCount].gameObject.SetActive(true);
        emojiStrip[emojiCount].sprite = emoji;
        emojiCount++;

        //disable buttons when emojis are fully allocated
        if (emojiCount >= emojiLimit)
            DisableInactiveButtons();
    }
    /// <summary>
    /// Hides the emote's slot and closes the gap through SortEmojiStrip, then re-enables the
    /// inactive buttons because the strip is below the limit again.
    /// </summary>
    public void RemoveEmoji(Emote _emoji)
    {
        if (emojiCount < 1)
            return;

        if (!emojiMap.ContainsKey(_emoji))
            return;

        int index = emojiStrip.FindIndexObject(emojiMap[_emoji]);

        emojiMap.Remove(_emoji);

        emojiStrip[index].gameObject.SetActive(false);

        emojiCount--;

        SortEmojiStrip(index);

        if (emojiCount < emojiLimit)
            EnableInactiveButtons();
    }

    public void EnableInactiveButtons()
    {
        for (int i = 0; i < emojiButtons.Length; i++)
            emojiButtons[i].EnableIfInactive();
    }
    public void DisableInactiveButtons()
    {
        for (int i = 0; i < emojiButtons.Length; i++)
            emojiButtons[i].DisableIfInactive();
    }
    void ResetButtons()
    {
        for (int i = 0; i < emojiButtons.Length; i++)
        {
            emojiButtons[i].SetInactive();
            emojiButtons[i].EnableIfInactive();
        }
    }
    void SetAllButtonsInactive(GuestbookEmojiElement _element)
    {
        for (int i = 0; i < emojiButtons.Length; i++)
        {
            if(emojiButtons[i] != _element)
                emojiButtons[i].SetInactive();
        }
    }
    /// <summary>
    /// Shifts the used slots after pivot left by one, in both the array and the sibling order, and
    /// puts the removed Image right after them. Starting from [A,B,C,D] and removing B, emojiCount
    /// is already 3: pivot 1 takes C, pivot 2 takes D, and B lands at index 3, giving [A,C,D,B].
    /// </summary>
    void SortEmojiStrip(int pivot)
    {
        Image temp = emojiStrip[pivot];
        for(; pivot < emojiCount; pivot++)
        {
            emojiStrip[pivot] = emojiStrip[pivot + 1];
            emojiStrip[pivot + 1].transform.SetSiblingIndex(pivot);
        }

        emojiStrip[pivot] = temp;
    }
    #endregion

    #region MENU CONTROLLER BEHAVIOUR
    public override void Push(bool isModal = false)
    {
        base.Push(isModal);

        bool isOwner = NetworkManager.ownsLevel;
    }

    public override void Pop()
    {
        base.Pop();

        UGen.GaLogScreenCommons();
    }

    /// <summary>
    /// Visitors post their current strip before the window pops; the owner only closes it.
    /// </summary>
    public void Dismiss()
    {
        bool isOwner = NetworkManager.ownsLevel;
        //post only if its someone else's level
        if (!isOwner)
        {
            PostGuestbookEntry();
        }
        Pop();
    }

    /// <summary>
    /// Clears the strip display, the emote map and the count together, because AddEmoji uses
    /// emojiCount as the next slot index and the map for duplicate checks.
    /// </summary>
    void ResetGuestbook()
    {
        for (int i = 0; i < emojiStrip.Length; i++)
            emojiStrip[i].gameObject.SetActive(false);

        emojiMap.Clear();
        emojiCount = 0;
        ResetButtons();
    }

    void ShowVisitorGuestbook()
    {
        visitorGuestbook.SetActive(true);
        ownerGuestBook.SetActive(false);

        GetVisitorGuestbook();
    }
    /// <summary>
    /// Sets the list labels from the rows left by the previous fetch, then refreshes them through
    /// GetGuestbook.
    /// </summary>
    void ShowOwnerGuestbook()
    {
        visitorListLabelGroup.SetActive(activePool.Count > 0);
        noVisitorsLabelGroup.SetActive(false);

        visitorGuestbook.SetActive(false);
        ownerGuestBook.SetActive(true);

        GetGuestbook();
    }
    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// Called from Start; destroys leftover inactive rows and creates startingPoolSize hidden rows
    /// under visitorListParent.
    /// </summary>
    public void InitializePool()
    {
        CleanVisitorElements();
        for (int i = 0; i < startingPoolSize; i++)
            CreateNewElement();
    }

    void SetTitle(string _title)
    {
    }

    void SetPortrait(Sprite _portrait)
    {
        guestbookOwnerPortrait.sprite = _portrait;
    }
    /// <summary>
    /// Falls back to generic title and owner text when the profile or its name is missing. A null
    /// profile also clears the portrait; otherwise the portrait arrives later through
    /// AvatarPortraitCache.
    /// </summary>
    void PopulateOwnerData(ProfileData _profile)
    {
        if(_profile == null)
        {
            guestbookTitle.SetText("Guestbook");
            guestbookMenuOwner.SetText("A DALDATEC Citizen");
            guestbookOwnerPortrait.sprite = null;
            return;
        }

        if (_profile.name.IsNullOrEmpty())
        {
            guestbookTitle.SetText("Guestbook");
            guestbookMenuOwner.SetText("A DALDATEC Citizen");
        }
        else
        {
            guestbookTitle.SetText(_profile.name + "'s Guestbook");
            guestbookMenuOwner.SetText(_profile.name);
        }

        AvatarPortraitCache.Get(_profile.avatarImageUrl, SetPortrait);
    }

    protected override void Start()
    {
        base.Start();
        InitializePool();
    }

    /// <summary>
    /// Each time the window is enabled it picks owner or visitor mode and requests the level
    /// owner's profile for the header.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        if (NetworkManager.ownsLevel)
            ShowOwnerGuestbook();
        else
            ShowVisitorGuestbook();

        ProfileData.Get(SaveLoadManager.instance.GetActiveLevelRecord().owner, PopulateOwnerData);
    }
    #endregion

    /// <summary>
    /// Display data for one row; visitTime is a string that GuestbookVisitorElement later passes to
    /// DateTime.Parse.
    /// </summary>
    public struct GuestbookData
    {
        public string visitorName;
        public string visitorPortralURL;
        public string visitTime;

        public string[] emojis;

        public GuestbookData(VisitorData _visitorData, string vTime, string[] vEmojis)
        {
            visitorName = _visitorData.visitorName;
            visitorPortralURL = _visitorData.visitorPortralURL;
            visitTime = vTime;
            emojis = vEmojis;
        }
    }

    public struct VisitorData
    {
        public string visitorName;
        public string visitorPortralURL;

        public VisitorData(string vName, string vPortrait)
        {
            visitorName = vName;
            visitorPortralURL = vPortrait;
        }
    }

    /// <summary>
    /// Key prefixes, each suffixed with pqId, so every home keeps its own entry id, owner id and
    /// deadline.
    /// </summary>
    public static string guestbookPPKey = "guestbookVisitorKey";
    public static string guestbookPPIdKey = "guestbookVisitorIdKey";
    public static string guestbookPPTimestamp = "guestbookVisitorTimestamp";
}
