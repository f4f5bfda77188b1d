/*
 * Defines reply types for username checks, daily quests and the mailbox, with computed properties
 * that turn server strings into times, colors and flags. Quest timing compares a parsed start time
 * with local now, and completion checks each goal's count against its quantity. Mailbox letters
 * read their text from the en entry of their content map. The GET daily quest reply reuses the
 * same definition and quest classes.
 */
using System;
using System.Collections.Generic;
using Daldatec;

#region VerifyUsername

[ResponseAuth]
public class VerifyUsernameResponse
{
    public bool allowable;
    public bool available;
}

#endregion

#region DailyQuests

[ResponseProgression]
public class DailyQuestResponse
{
    public Definition[] definitions;
    public Quest[] quests;

    public class Definition
    {
        public int id;
        public Content content;

        public string color;
        public int reward;
        public ItemPackageRecord ad_reward;

        public UnityEngine.Color Color
        {
            get
            {
                // Cyan is used when the color string is empty; otherwise a leading # is added so
                // Unity's html color parser can read it, so ff8800 becomes #ff8800.
                UnityEngine.Color color = UnityEngine.Color.cyan;

                if (!UGen.IsNullOrEmpty(this.color))
                    UnityEngine.ColorUtility.TryParseHtmlString("#" + this.color, out color);

                return color;
            }
        }

        public class Content
        {
            public Language en;
            public class Language
            {
                public string desc;
                public string title;
            }
        }
    }

    public class Quest
    {
        public string started_at;
        public string id;
        public Goal[] goals;
        public int quest;

        public DateTime startTime
        {
            get
            {
                // A missing start string counts as now, so such a quest shows zero seconds until
                // start and is active by time.
                return UGen.IsNullOrEmpty(started_at) ? DateTime.Now : DateTime.Parse(started_at);
            }
        }
        public int secondsUntilStart
        {
            get
            {
                // Positive while the start lies ahead; the int cast truncates toward zero, so 2.9
                // seconds ahead reads as 2, and anything under a second reads as 0, which already
                // counts as active.
                return (int)(startTime - DateTime.Now).TotalSeconds;
            }
        }
        public bool activeByTime => secondsUntilStart <= 0;
        public bool Complete
        {
            get
            {
                // Complete only when every goal's count has reached its quantity; an empty goals
                // array counts as complete.
                foreach (var goal in goals)
                    if (goal.count < goal.quantity)
                        return false;
                return true;
            }
        }

        public class Goal
        {
            public string title;
            public string metric;
            public int quantity;
            public int count;
            public int lastCount;
        }
    }
}

[ResponseGET]
[ResponseProgression]
public class DailyQuestResponseGet
{
    public DailyQuestResponse.Definition[] definitions;
    public DailyQuestResponse.Quest[] quests;
}

#endregion

#region Mail

[ResponseGET]
[ResponseSocial]
public class MailboxResponse
{
    public MailboxLetterData[] messages; // letter
    public MailboxLetterSender[] senders;
    public MailboxSettings settings;

    public class MailboxLetterData
    {
        public string id;
        public bool announcement;
        public int sender;
        public int owner;
        public Dictionary<string, Context> content;
        public string sent_at;
        public string expires_at;
        public string read_at;
        public string saved_at;
        public Attachment[] attachments; // package

        /// <summary>
        /// Text comes from the en entry only; a content map without that key makes the dictionary
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public string subject => content["en"].subject;
        public string body => content["en"].body;
        public string header => content["en"].header;

        public DateTime sentAt => DateTime.Parse(sent_at);

        public string expiresAt
        {
            get
            {
                if (UGen.IsNullOrEmpty(expires_at))
                    return "NEVER";
                // Counts whole days left, truncated: 1.9 days shows as 1 Day, 0.5 days as 0 Days,
                // and an expired letter gives a negative count.
                var days = (DateTime.Parse(expires_at) - DateTime.Now).Days;
                return days + (days == 1 ? " Day" : " Days");
            }
        }

        public bool read => !UGen.IsNullOrEmpty(read_at);
        public bool saved => !UGen.IsNullOrEmpty(saved_at);

        public bool claimed
        {
            get
            {
                // A letter with no attachments counts as claimed; otherwise one claimed attachment
                // is enough to mark the whole letter claimed.
                if (attachments == null || attachments.Length == 0)
                    return true;
                foreach (var attachment in attachments)
                    if (attachment.claimed)
                        return true;
                return false;
            }
        }

        public class Context
        {
            public string subject;
            public string body;
            public string header;
        }

        public class Attachment
        {
            public string icon;
            public string claimed_at;
            public ItemPackageRecord package;
            public bool claimed => !UGen.IsNullOrEmpty(claimed_at);
        }
    }

    public class MailboxLetterSender
    {
        public int ugid;
        public string dname;
        public bool is_admin;
    }

    public class MailboxSettings
    {
        public int messages_max;
        public int saved_max;
        public int announce_max;
    }
}

[ResponseSocial]
public class MailboxClaimResponse
{
    public string claimed; // letter
    public bool success;
    public Yield[] yield; // package

    public class Yield
    {
        public string kind;
        public string pkey;
        public int quantity;
    }
}

[ResponseSocial]
public class MailboxSendResponse {}

#endregion
