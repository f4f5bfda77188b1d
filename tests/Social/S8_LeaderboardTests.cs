/*
 * Ranks race times on the trophy legends, the profile banners and the leaders inspector, then
 * takes a selfie for the trophy. Two other players post times straight to the server over HTTP.
 * The signed-in player's time goes out through the socket's context channel. The test checks that
 * banners, legend slots and inspector rows reorder once that time arrives. Static handlers, the
 * socket and the forced force-factor response outlive the test, so Dispose clears them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using MiniGame;
using TMPro;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using M5 = Tests.Meta.M5_Tests;

namespace Tests.Social
{
    public class S8_Tests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        /// <summary>
        /// Clears static state so that the next test starts without the forced level, the socket or
        /// pending context messages.
        /// </summary>
        public override void Dispose() { ProgressionDataManager.playerForceFactorResponse = null; u.SocketManager.Shutdown(); srv.Stop(); u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear(); Tests.Meta.M6_Tests.Clean(); base.Dispose(); }
        static bool Wait(System.Func<bool> c) => Tests.Network.N1_Tests.Wait(c);
        /// <summary>
        /// Each call makes a distinct 1×1 sprite, so an assert can tell by reference which banner
        /// or emblem was chosen.
        /// </summary>
        static Sprite Art() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.one * 0.5f);
        /// <summary>
        /// Reads a field of the component's `_components` holder by reflection.
        /// </summary>
        static T Part<T>(object owner, string name) => Get<T>(Get<object>(owner, "_components"), name);

        // Another player's race time, sent by their own client.
        void Race(string name, float time)
        {
            string token; int ugid;
            lock (srv.State) { var p = srv.State.CreatePlayer(name); token = srv.State.NewToken(p); ugid = p.Ugid; }
            using var http = new HttpClient(); http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            // InvariantCulture keeps the decimal point as "." in any locale, so 80.25 is never
            // sent as "80,25".
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["score"] = time.ToString(System.Globalization.CultureInfo.InvariantCulture) });
            Assert.True(http.PostAsync($"{srv.BaseAddress}/v0/player/{ugid}/outpost/gizmo_speedway_or/metric/totalracetime/score/store", form).Result.IsSuccessStatusCode);
        }

        [Fact]
        public void S8_RaceTimeRanksOnTrophyAndProfileThenSelfie()
        {
            var me = M5.SignIn(srv, "Ada");
            M5.Windows(); ProfileData.profileDatas.Clear(); u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear();
            u.BellaRenFirebase.storage = Firebase.Storage.FirebaseStorage.DefaultInstance;
            // The reset counter below is counted down to this weekly rollover time.
            LoginManager.settingsRecord.leaderboardRolloverTime = "Monday 00:00";
            // Forces force-factor level 4, which keeps the brawl banner on its unlock panel.
            ProgressionDataManager.playerForceFactorResponse = new PlayerForceFactorResponse { player = new PlayerForceFactorResponse.Player { level = 4 } };
            SaveLoadManager.active = new LevelRef("Gizmo Speedway!", 5);                // boards are named from it: "gizmo_speedway" + race mode
            // Clears the singletons so that the objects built below register as new instances.
            LeaderboardManager.instance = null; LeaderboardLegends.instance = null; OutpostRace.instance = null; BackyardBrawlMiniGame.instance = null;
            // Lower times rank higher: 70 s comes first and 80.25 s second until the signed-in
            // player's time is added.
            Race("Bob", 70f); Race("Cy", 80.25f);
            Sprite first = Art(), second = Art(), low = Art();
            // Builds a profile banner for one outpost and metric, formatted as time, with the
            // three placement sprites.
            LeaderboardProfileElement Banner(string outpost, string metric, OvermapOutpostType type) => M5.Ui<LeaderboardProfileElement>(b =>
            {
                var d = Get<object>(b, "_data");
                foreach (var (f, v) in new (string, object)[] { ("outposts", new[] { outpost }), ("metric", metric), ("formatAsTime", true), ("overmapOutpostType", type), ("firstPlaceBanner", first), ("secondPlaceBanner", second), ("lowPlacementBanner", low) }) Set(d, f, v);
            });
            var speedway = Banner("gizmo_speedway_or", "totalracetime", OvermapOutpostType.Movement);
            var brawl = Banner("backyard", "kills", OvermapOutpostType.PVP_0);
            var slots = Enumerable.Range(0, 3).Select(_ => M5.Ui<LeaderboardLegendElement>(e => { var d = Get<object>(e, "_data"); Set(d, "firstPlaceEmblem", first); Set(d, "secondPlaceEmblem", second); Set(d, "lowPlacementEmblem", low); })).ToList();
            M5.Ui<LeaderboardLegends>(l => Set(Get<object>(l, "_components"), "legends", slots));
            // Four inspector rows for a board that will hold three names, so the last row should
            // be hidden.
            var top = Enumerable.Range(0, 4).Select(_ => M5.Ui<LeaderboardInspectorElement>()).ToArray();
            var insp = M5.Ui<LeaderboardInspector>(i => Set(Get<object>(i, "_components"), "topTenLeaderboardInspectorElements", top));
            var board = M5.Ui<LeaderboardManager>(m => { Set(Get<object>(m, "_components"), "profileBanners", new List<LeaderboardProfileElement> { speedway, brawl }); Set(Get<object>(m, "_components"), "leaderboardInspector", insp); });
            EngineHost.Build(() => { new GameObject("save").AddComponent<SaveLoadManager>(); new GameObject("socket").AddComponent<u.SocketManager>(); });
            // The asserts wait on the reset label because it is filled asynchronously.
            board.AwakenInstance();                                                  // the profile view starts it
            Assert.True(Wait(() => Part<TextMeshProUGUI>(board, "leaderboardResetCounterLabel").text?.Length > 0));
            Assert.True(Part<GameObject>(speedway, "nonPlacementContainer").activeSelf && !Part<GameObject>(speedway, "statsContainer").activeSelf);   // no time this week yet
            Assert.True(Part<GameObject>(brawl, "forceFactorUnlockContainer").activeSelf && !Part<GameObject>(brawl, "statsContainer").activeSelf);  // level 4 < 6
            Assert.Matches(@"^(\d+d )?\d+h$", Part<TextMeshProUGUI>(board, "leaderboardResetCounterLabel").text);

            // Creating the race minigame loads that outpost's legends. The brawl minigame is added
            // disabled.
            EngineHost.Build(() => { var bb = new GameObject("brawl").AddComponent<BackyardBrawlMiniGame>(); bb.enabled = false; new GameObject("race").AddComponent<OutpostRace>(); });   // entering the speedway
            Assert.True(Wait(() => Part<TextMeshProUGUI>(slots[1], "nameLabel").text == "Cy"));
            // Times are shown as minutes, seconds and hundredths: 70 s reads "01:10:00".
            Assert.Equal(("1", "01:10:00"), (Part<TextMeshProUGUI>(slots[0], "placeLabel").text, Part<TextMeshProUGUI>(slots[0], "scoreLabel").text));
            // With only two times posted, the third slot shows its open state.
            Assert.True(Part<GameObject>(slots[2], "positionOpenContainer").activeSelf && !Part<GameObject>(slots[2], "bannerUIContainer").activeSelf);

            // Sending before the socket connects could lose the metric.
            Assert.True(Wait(() => srv.IsConnected(me.Ugid)));
            // The body logged on the server shows that the race mode suffix turns the base outpost
            // name into "gizmo_speedway_or".
            LeaderboardManager.SendRaceMetricsToServer(OutpostRace.instance.RaceModeSuffix, 75.5f);   // the race ended
            Assert.True(Wait(() => { lock (srv.State) return srv.State.ContextLog.Any(l => l.body == "gizmo_speedway_or/totalracetime=75.5"); }));
            board.GetActiveOutpostLegends(); board.GetProfileData();
            // A time of 75.5 s sits between 70 and 80.25, so the signed-in player moves to second
            // and the 80.25 s player to third.
            Assert.True(Wait(() => Part<TextMeshProUGUI>(slots[1], "nameLabel").text == "Ada" && Part<TextMeshProUGUI>(speedway, "placeLabel").text == "2"));
            // 75.5 s is 1 min 15 s and 50 hundredths, so it reads "01:15:50". Second place uses
            // the second-place sprite.
            Assert.Equal((second, "01:15:50", "Your Best: 01:15:50"), (Part<Image>(speedway, "bannerImage").sprite, Part<TextMeshProUGUI>(speedway, "currentLabel").text, Part<TextMeshProUGUI>(speedway, "yourBestLabel").text));
            Assert.True(Part<GameObject>(speedway, "personalBestContainer").activeSelf);
            speedway.UE_Click(); // the banner opens the week's leaders, in order; rows past them hidden
            Assert.True(Wait(() => Part<TextMeshProUGUI>(top[1], "nameLabel").text == "Ada"));
            // The inspector title is the outpost id in upper case with underscores turned into
            // spaces.
            Assert.Equal(("GIZMO SPEEDWAY OR LEADERS", "1 2 3", false), (Part<TextMeshProUGUI>(insp, "outpostNameLabel").text, string.Join(" ", top.Take(3).Select(r => Part<TextMeshProUGUI>(r, "positionLabel").text)), top[3].gameObject.activeSelf));
            Assert.Equal((2, 75.5f), (board.GetCurrentPosition("gizmo_speedway_or", "totalracetime"), board.GetAllTimeBestScore("gizmo_speedway_or", "totalracetime")));
            Assert.Equal((low, "Cy"), (Part<Image>(slots[2], "placeImage").sprite, Part<TextMeshProUGUI>(slots[2], "nameLabel").text));
            Assert.True(Wait(() => OutpostMinigameSelfiePrompt.instance.gameObject.activeSelf));   // no portrait of mine yet

            CameraManager.instance = null; LeaderboardSelfieController.instance = null;
            // A one-second countdown keeps the timing below short. The controller starts closed.
            var cam = M5.Ui<CameraManager>(); var selfie = M5.Ui<LeaderboardSelfieController>(c => Set(Get<object>(c, "_data"), "countDownDuration", 1f), active: false);
            OutpostMinigameSelfiePrompt.instance.UE_Click();
            Assert.True(selfie.IsOpen && Get<bool>(cam, "selfieMode") && !OutpostMinigameSelfiePrompt.instance.gameObject.activeSelf);
            EngineHost.RunFor(0.5f);
            // Halfway through the countdown, the label reads "1".
            Assert.Equal("1", Part<TextMeshProUGUI>(selfie, "autoTimerCounterLabel").text);
            // The total time is now 1.1 s, which is past the one-second countdown.
            EngineHost.RunFor(0.6f);                                                 // the countdown took the shot
            Assert.True(Part<GameObject>(selfie, "validationScreenContainer").activeSelf && Part<Image>(selfie, "avatarImage").sprite != null);
            selfie.UE_UsePose();
            Assert.False(selfie.IsOpen || Get<bool>(cam, "selfieMode"));
            Assert.Same(Part<Image>(selfie, "avatarImage").sprite.texture, Part<Image>(slots[1], "avatarImage").sprite.texture);   // my trophy slot shows it at once
            // Fetching the portrait from storage shows it was uploaded, not only shown on the
            // local slot.
            Sprite back = null; u.BellaRenFirebase.DownloadPortrait("gizmo_speedway_or", me.Ugid, s => back = s);
            Assert.True(Wait(() => back != null));                                   // stored for the other players' trophies
        }
    }
}
