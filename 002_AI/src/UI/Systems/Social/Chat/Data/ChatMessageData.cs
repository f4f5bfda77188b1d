/*
 * Holds one chat message's sender, text, timestamp and flags, plus per-emoji reaction lists and
 * the ids of users who have hidden it. The constructor replaces the list initializers with its
 * arguments, so both lists may be null afterwards; AddReaction and DeleteForUser create them on
 * demand and keep their entries unique.
 */
using System;
using System.Collections.Generic;

namespace UI.Systems.Social.Chat.Data
{
    /// <summary>
    /// A decoded version of a chat message event received from the server
    /// </summary>
    [System.Serializable]
    class ChatMessageData
    {
        [System.Serializable]
        internal class Reaction
        {
            internal ChatMessageEmoji chatMessageEmoji;
            internal List<string> users;
        }

        internal int senderUGID;
        internal List<Reaction> reactions = new List<Reaction>();
        /// <summary>
        /// Not set by the constructor, so it stays false unless assigned afterwards.
        /// </summary>
        internal bool special;
        internal int chatId;
        internal string messageId;
        internal List<int> deletedUsers = new List<int>();
        internal bool history;
        internal byte teamFilter;
        internal string text;
        internal bool isAdminMessage;
        internal DateTime updatedAt;

        public ChatMessageData(int chatId, int senderUGid, string messageId, string text, List<Reaction> reactions, List<int> deletedUsers, bool isAdminMessage, DateTime updatedAtUtc, bool history, byte teamFilter = Byte.MaxValue)
        {
            this.chatId = chatId;
            this.senderUGID = senderUGid;
            this.messageId = messageId;
            this.text = text;
            this.reactions = reactions;
            this.deletedUsers = deletedUsers;
            this.isAdminMessage = isAdminMessage;
            // Stored as given; the parameter name says UTC, and the chat UI subtracts it from
            // DateTime.UtcNow.
            this.updatedAt = updatedAtUtc;
            this.history = history;
            this.teamFilter = teamFilter;
        }

        internal void AddReaction(ChatMessageEmoji chatMessageEmoji, string userId)
        {
            if (this.reactions == null)
            {
                this.reactions = new List<Reaction>();
            }

            foreach (Reaction r in this.reactions)
            {
                // An emoji already present gets the user appended once; a repeat reaction by the
                // same user is ignored.
                if (r.chatMessageEmoji == chatMessageEmoji)
                {
                    if (r.users.Contains(userId))
                    {
                        return;
                    }
                    r.users.Add(userId);
                    return;
                }
            }

            // The first reaction with this emoji starts a new entry holding just this user.
            this.reactions.Add(new Reaction { chatMessageEmoji = chatMessageEmoji, users = new List<string> { userId } });
        }

        internal void DeleteForUser(int userId)
        {
            if (this.deletedUsers == null)
            {
                this.deletedUsers = new List<int>();
            }

            // Hiding twice for the same user keeps a single entry.
            if (this.deletedUsers.Contains(userId))
            {
                return;
            }

            this.deletedUsers.Add(userId);
        }
    }
}
