/*
 * Checks the HUD EmotePanel for a player signed in through the meta test helpers. The panel is
 * built with emoji, emote and sticker pages and two default recents. The player record then hides
 * premium items the player does not own, and tapping items reorders the recents, which are saved
 * to SettingsManager.recentEmotes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Tests.Meta;

namespace Tests.Social
{
    public class S1_EmoteTests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        /// <summary>
        /// Clears the panel singleton and the meta tests' state along with the server.
        /// </summary>
        public override void Dispose() { HUDBehaviour<EmotePanel>.instance = null; srv.Stop(); M6_Tests.Clean(); base.Dispose(); }

        // The HUD emote panel on a first run: recents from the defaults, premium items shown once owned, a tapped one first among the recents.
        [Fact]
        public void S1_EmotePanelRecentsAndPurchases()
        {
            // Ada owns only "heart". A null recentEmotes makes the panel start from
            // defaultRecents.
            M5_Tests.SignIn(srv, "Ada", p => p.Emojis.Add("heart")); SettingsManager.recentEmotes = null;
            SingleWindow<SelfieCameraController>.instance = null; M2_Tests.Scene<SelfieCameraController>().gameObject.SetActive(false);
            EmojiData Item<T>(Emote type, bool premium = false) where T : EmojiData { var d = ScriptableObject.CreateInstance<T>(); Set(d, "type", type); Set(d, "serverName", type.ToString()); Set(d, "premium", premium); return d; }
            EmojiActiveCollection Page(params EmojiData[] items) { var c = ScriptableObject.CreateInstance<EmojiActiveCollection>(); c.emojiCollection = items; return c; }
            // heart, bee and wave are premium, and wave is an EmoteData placed on the emotes page.
            EmojiData happy = Item<EmojiData>(Emote.happy), heart = Item<EmojiData>(Emote.heart, true), bee = Item<EmojiData>(Emote.bee, true), wave = Item<EmoteData>(Emote.wave, true);
            var button = M5_Tests.Ui<ChatEmoteButton>(); EngineHost.MakePrefab(button.gameObject); HUDBehaviour<EmotePanel>.instance = null;
            var panel = M5_Tests.Ui<EmotePanel>(p => { Set(Get<object>(p, "_prefabs"), "chatButtonPrefab", button); var d = Get<object>(p, "_data");
                Set(d, "emojis", Page(happy, Item<EmojiData>(Emote.sad), heart, bee)); Set(d, "emotes", Page(wave)); Set(d, "stickers", Page()); Set(d, "defaultRecents", new List<Emote> { Emote.happy, Emote.sad }); });
            EngineHost.Step(1);
            List<ChatEmoteButton> Buttons(string list) => Get<List<ChatEmoteButton>>(Get<object>(panel, "_components"), list);
            string Recents() => string.Join(" ", Buttons("recentButtons").OrderBy(b => b.transform.GetSiblingIndex()).Select(b => b.EmojiData.Type));
            bool Shown(string list, EmojiData d) => Buttons(list).Single(b => b.EmojiData == d).gameObject.activeSelf;
            // The defaults give "happy sad"; there are four emoji buttons and one emote button.
            Assert.Equal(("happy sad", 4, 1), (Recents(), Buttons("emojiButtons").Count, Buttons("emoteButtons").Count));
            u.Server.GetPlayerRecord(u.Server.RefreshPlayer); // the player record: unowned premium items hide
            Assert.True(Tests.Network.N1_Tests.Wait(() => !Shown("emojiButtons", bee)));
            // The owned heart and the free happy show; the unowned premium wave hides.
            Assert.True(Shown("emojiButtons", heart) && Shown("emojiButtons", happy) && !Shown("emoteButtons", wave));
            Buttons("emojiButtons").Single(b => b.EmojiData == heart).UE_Emote(); // first among the recents, the oldest drops out
            Buttons("recentButtons").Single(b => b.EmojiData == happy).UE_Emote(); // a recent one keeps its place
            EngineHost.Step(1);
            // Two buttons are marked recent, matching the saved list.
            Assert.Equal(("heart happy", 2), (Recents(), panel.GetComponentsInChildren<ChatEmoteButton>().Count(b => b.recent)));
            Assert.Equal(new[] { "heart", "happy" }, SettingsManager.recentEmotes);
        }
    }
}
