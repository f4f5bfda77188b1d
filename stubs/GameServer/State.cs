// Stand-in for the game's server: the in-memory stores (players, tokens, social, levels, economy, mail, ...).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public class PlayerRec
    {
        public int Ugid; public string Name, Email, Pass, CreatedAt, ActivatedAt;
        public bool IsAdmin; public bool? Approved = true;
        public long Credits, Crystals, Xp, Level = 1, Matches, Wins, Losses, Draws, Delta;
        public int Renames, Invites;
        public string Meta = "{}", UserMeta = "{}", Region = "", Country = "";
        public List<int> States = new List<int>();
        public List<string> Actions = new List<string> { "play", "create-gizmo" };
        // Character
        public int CharacterId; public string Appearance, AvatarKey, CharacterMeta, AvatarUrl;
        // Inventory
        public Dictionary<int, List<string>> GadgetLoadouts = new Dictionary<int, List<string>>(), GizmoLoadouts = new Dictionary<int, List<string>>();
        public List<int> Dlcs = new List<int>(), Dyes = new List<int>();
        public List<string> Emojis = new List<string>(), Emotes = new List<string>(), Variants = new List<string>(), Gadgets = new List<string>();
        public Dictionary<string, int> Blocks = new Dictionary<string, int>(), GadgetCards = new Dictionary<string, int>(), BlockCards = new Dictionary<string, int>();
        public Dictionary<int, int> Tokens = new Dictionary<int, int>();
        public Dictionary<int, int> Fragments = new Dictionary<int, int>();
        public List<int> SkusOwned = new List<int>();
        // Social
        public HashSet<int> Friends = new HashSet<int>(), RequestsIn = new HashSet<int>(), RequestsOut = new HashSet<int>(), Blocked = new HashSet<int>();
        // Progression
        public Dictionary<string, long> Metrics = new Dictionary<string, long>();
        public HashSet<string> ClaimedAchievements = new HashSet<string>(), ClaimedRewards = new HashSet<string>();
        public Dictionary<int, DateTime> QuestStarted = new Dictionary<int, DateTime>();
        public Dictionary<int, string> QuestCompleted = new Dictionary<int, string>(), QuestClaimed = new Dictionary<int, string>();
        public HashSet<int> QuestDismissed = new HashSet<int>(); public int QuestDismissals;
        public int DailyClaims; public string LastDailyClaim;
        public string AgeGate; public int AppRating; public bool ReviewedExternally;
    }

    public class LevelRec
    {
        public int Id, Owner; public string Title, Description = "", Kind, Teams, CreatedAt, UpdatedAt, DeletedAt, ActivatedAt, RejectedAt;
        public bool Coop, Private, IsHome; public List<string> Tags = new List<string>(), Feature = new List<string>();
        public string Image, Voxels; // file names
        public Dictionary<int, int> Ratings = new Dictionary<int, int>();
    }

    public class GizmoRec { public int Id, Owner, Sort; public string Title, Meta, Data, Image, CreatedAt, UpdatedAt; public bool Deleted; public Dictionary<string, int> BlockCounts = new Dictionary<string, int>(); }
    public class GuestRec { public int Id, Owner, Visitor; public string Home, Message, CreatedAt, UpdatedAt; public string[] Emojis; public bool HomeMatches(string h) => Home == h; }
    public class MailRec
    {
        public int Id, To, From; public string Subject, Body, Header, CreatedAt; public bool Deleted, Announcement;
        public List<Newtonsoft.Json.Linq.JObject> Attachments = new List<Newtonsoft.Json.Linq.JObject>();
        public Dictionary<int, string> ReadBy = new Dictionary<int, string>(), SavedBy = new Dictionary<int, string>();
        public HashSet<int> DeletedBy = new HashSet<int>(); public Dictionary<string, string> ClaimedBy = new Dictionary<string, string>();
    }
    public class ReportRec { public int Id, From; public string Kind; public Dictionary<string, string> Fields = new Dictionary<string, string>(); public string CreatedAt; }
    public class ChatMsg { public int Sender; public string Room, Message, SentAt; }
    public class MatchRec { public string Id, Kind, Summary, Room, StartedAt, EndedAt; public int Host, Arena; public bool Ranked; }

    public class State
    {
        public readonly Dictionary<int, PlayerRec> Players = new Dictionary<int, PlayerRec>();
        public readonly Dictionary<string, int> Tokens = new Dictionary<string, int>();
        public readonly Dictionary<string, int> Identities = new Dictionary<string, int>(); // "hash:..", "google:ticket", "email:.."
        public readonly HashSet<string> InitTokens = new HashSet<string>();
        // Game settings handed out at sign-in (SettingsRecord keys); tests may set any.
        public readonly Dictionary<string, object> Settings = new Dictionary<string, object>
        {
            ["PLAYER.HP"] = 100, ["PLAYER.HP.LEVEL"] = 10, ["ACCOUNT.CREATION.STARTING_CREDITS"] = 0, ["ACCOUNT.CREATION.STARTING_CRYSTALS"] = 0,
        };
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly Dictionary<int, LevelRec> Levels = new Dictionary<int, LevelRec>();
        public readonly Dictionary<int, GizmoRec> Gizmos = new Dictionary<int, GizmoRec>();
        public readonly List<GuestRec> Guestbook = new List<GuestRec>();
        public readonly List<MailRec> Mail = new List<MailRec>();
        public readonly List<ReportRec> Reports = new List<ReportRec>();
        public readonly List<ChatMsg> Chat = new List<ChatMsg>();
        public readonly Dictionary<string, MatchRec> Matches = new Dictionary<string, MatchRec>();
        public readonly List<(int ugid, string kind, string body)> ContextLog = new List<(int, string, string)>();
        int nextId = 1;
        public int NextId() => nextId++;
        public static string Now() => DateTime.UtcNow.ToString("o");

        public PlayerRec Player(int ugid) => Players.TryGetValue(ugid, out var p) ? p : null;
        public PlayerRec ByToken(string token) { lock (this) return token != null && Tokens.TryGetValue(token, out var u) ? Player(u) : null; }

        public PlayerRec CreatePlayer(string name = null)
        {
            var p = new PlayerRec { Ugid = 1000 + NextId(), CreatedAt = Now() };
            p.Name = name ?? "Player" + p.Ugid;
            p.CharacterId = NextId();
            p.Credits = Convert.ToInt64(Settings.TryGetValue("ACCOUNT.CREATION.STARTING_CREDITS", out var c) ? c : 0);
            p.Crystals = Convert.ToInt64(Settings.TryGetValue("ACCOUNT.CREATION.STARTING_CRYSTALS", out var y) ? y : 0);
            Players[p.Ugid] = p;
            return p;
        }

        public string NewToken(PlayerRec p) { var t = Guid.NewGuid().ToString("N"); Tokens[t] = p.Ugid; return t; }
        public string Name(int ugid) => Player(ugid)?.Name;
        public string SaveFile(byte[] data, string ext) { var n = Guid.NewGuid().ToString("N") + "." + ext; Files[n] = data; return n; }
    }
}
