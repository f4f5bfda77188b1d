using System;
using Photon.Realtime;

/// <summary>
/// One level as the browsers show it: its published (activated) and submitted (unactivated)
/// server records, whether a local file exists, or the live room it is being played in.
/// </summary>
public class LevelGridElement
{
    public string name;
    public LevelRecord activated;
    public LevelRecord unactivated;
    public bool existsOffline;
    public GameMode offlineGameMode = GameMode.count;
    public DateTime offlineCreationDate;
    public RoomInfo room;

    public LevelRecord GetLevelRecord() => activated ?? unactivated;

    public int userID => GetLevelRecord()?.owner ?? LoginManager.ugid;

    public GameMode GameMode => GetLevelRecord()?.GetGameMode() ?? offlineGameMode;

    public bool IsOnPC() => GetLevelRecord()?.isAvailableOnPC ?? false;
    public bool IsOnMobile() => GetLevelRecord()?.isAvailableOnMobile ?? false;

    /// <summary>A submission under review or rejected wins over the published record; a local file alone is in progress.</summary>
    public SubStatus subStatus
    {
        get
        {
            if (unactivated != null) return unactivated.isRejected ? SubStatus.Rejected : SubStatus.Pending;
            if (activated != null) return string.IsNullOrEmpty(activated.disabled_at) ? SubStatus.Published : SubStatus.Deactivated;
            return existsOffline ? SubStatus.InProgress : SubStatus.Invalid;
        }
    }

    public PendingStatus pendingStatus =>
        unactivated == null || unactivated.isRejected ? PendingStatus.NotPending
        : activated != null ? PendingStatus.PendingUpdate : PendingStatus.PendingNew;

    /// <summary>The newest date this level changed, for sorting.</summary>
    public DateTime lastUpdated
    {
        get
        {
            var r = GetLevelRecord();
            if (r != null && DateTime.TryParse(r.updated_at ?? r.created_at, out var d)) return d;
            return offlineCreationDate;
        }
    }
}
