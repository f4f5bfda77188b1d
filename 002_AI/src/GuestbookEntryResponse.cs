/*
 * Single guestbook entry reply; each record holds an id, timestamps, player and home numbers, a
 * message, emojis and an activity log.
 */
using System;

[Serializable]
[ResponseInventory]
public class GuestbookEntryResponse
{
    public GuestbookEntryRecord entry;

    [Serializable]
    public class GuestbookEntryRecord
    {
        public string id;
        public string created_at;
        public string updated_at;
        public int player;
        public int home;
        public string message;
        public string[] emojis;
        public GuestbookActivityRecord[] activity;

        /// <summary>
        /// Prefers updated_at and falls back to created_at only when updated_at is null; an empty
        /// string still counts as set.
        /// </summary>
        public string Timestamp
        {
            get
            {
                if (updated_at != null)
                    return updated_at;
                else
                    return created_at;
            }
        }
    }

    [Serializable]
    public class GuestbookActivityRecord
    {
        public string created_at;
        public string key;
        public int resource;
    }
}
