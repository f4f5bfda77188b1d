/*
 * Holds one serializable chat color scheme, whose id is expected to match one of the role
 * constants below. The static none scheme is a fallback: black text and magenta for every other
 * color it sets.
 */
using System;
using UnityEngine;

namespace UI.Systems.Social.Chat
{
    [Serializable]
    public class ChatColor
    {
        public const string ADMIN = "admin";
        public const string CLUB = "club";
        public const string FRIEND = "friend";
        public const string GROUP = "group";
        public const string INACTIVE = "inactive";
        public const string NOTIFICATION = "notification";
        public const string PLAYER = "player";
        public const string STRANGER = "stranger";
        public const string SYSTEM = "system";
        public const string NPCColor = "npc_enemy";
        
        public string id;
        public Color text;
        public Color timestamp;
        public Color background;
        public Color titlebar;
        public Color titlebarFill;
        public Color outline;
        public Color miniChatUsername;
        public Color miniChatMessage;
        
        /// <summary>
        /// Id and timestamp are left at their defaults: a null id and transparent black.
        /// </summary>
        public static ChatColor none = new ChatColor()
        { 
            text = Color.black, 
            background = Color.magenta, 
            titlebar = Color.magenta, 
            titlebarFill = Color.magenta,
            outline = Color.magenta,
            miniChatUsername = Color.magenta,
            miniChatMessage = Color.magenta
        };
    }
}
