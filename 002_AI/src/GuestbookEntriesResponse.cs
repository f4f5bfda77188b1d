/*
 * Guestbook entry list, plus each owner's ugid, name and avatar url.
 */
using System;

[Serializable]
[ResponseGET]
[ResponseFastParse]
public class GuestbookEntriesResponse
{
    public GuestbookEntryResponse.GuestbookEntryRecord[] entries;
    public GuestbookPlayerData[] owners;

    [Serializable]
    public class GuestbookPlayerData
    {
        public int ugid;
        public string name;
        public string avatar_url;
    }
}
