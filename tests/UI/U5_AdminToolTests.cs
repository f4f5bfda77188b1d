using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    public class U5_Tests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        readonly GameServer.PlayerRec me, bob;

        public U5_Tests()
        {
            StatisticsManager.tokenIsClosed = false;
            lock (srv.State)
            {
                me = srv.State.CreatePlayer("Admin"); me.IsAdmin = true; me.Credits = 70; me.Crystals = 5;
                bob = srv.State.CreatePlayer("Bob"); bob.Crystals = 9;
                LoginManager.SetToken(srv.State.NewToken(me), true);
            }
            Add<u.Server>();
        }

        public override void Dispose() { srv.Stop(); base.Dispose(); }

        static bool Wait(Func<bool> c, int ms = 8000) => Tests.Network.N1_Tests.Wait(c, ms);

        [Fact]
        public void U5_AdminCheatsChangeHoldingsOnTheServer()
        {
            AdminUtils.instance = null;
            Add<AdminUtils>();
            LoginManager.user.ugid = me.Ugid;
            AdminUtils.AddCredits(50);
            AdminUtils.AddBronzeToken();
            AdminUtils.AddBlocks(new Dictionary<string, int> { ["stone"] = 3, ["glass"] = 1 });
            AdminUtils.RemoveCrystal(4, bob.Ugid);
            Assert.True(Wait(() => { lock (srv.State) return me.Credits == 120 && me.Tokens.GetValueOrDefault(1) == 1 && me.Blocks.Count == 2 && bob.Crystals == 5; }));
            Assert.True(Wait(() => LoginManager.player?.credits == 120)); // the cheat reloads the player record
            Assert.Equal(3, me.Blocks["stone"]);
            Assert.Equal(5, me.Crystals);

            // a non-admin's cheat is refused by the server: nothing changes
            lock (srv.State) me.IsAdmin = false;
            AdminUtils.AddCredits(500);
            Wait(() => false, 1500);
            Assert.Equal(120, me.Credits);
        }

        static object Part(object owner, string field)
        {
            var f = owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
            var v = Activator.CreateInstance(f.FieldType, true); f.SetValue(owner, v); return v;
        }

        [Fact]
        public void U5_BanningToolSuspendsAndLifts()
        {
            var go = new GameObject("Banning"); go.SetActive(false);
            var tool = go.AddComponent<BanningAdminTool>();
            var c = Part(tool, "_components"); var d = Part(tool, "_dynamics");
            TMP_InputField Input() => new GameObject("in").AddComponent<TMP_InputField>();
            var ugid = Input(); var duration = Input(); var reason = Input();
            Set(c, "ugidInput", ugid); Set(c, "durationInput", duration); Set(c, "reasonInput", reason);
            foreach (var n in new[] { "durationObject", "reasonObject", "banTypeDropDown", "successScreen", "sendJuice", "deselectBanType" }) Set(c, n, new GameObject(n));
            Set(c, "banTypeText", new GameObject("t").AddComponent<TextMeshProUGUI>());
            Set(c, "usersInInstance", new GameObject("u").AddComponent<TextMeshProUGUI>());
            Set(d, "suspendText", "Suspend"); Set(d, "unbanText", "Unban");
            go.SetActive(true);

            tool.UE_SwitchBanType();          // picker open: apply only closes it
            tool.UE_Apply();
            Assert.False(Get<GameObject>(c, "banTypeDropDown").activeSelf);

            tool.UE_SwitchBanTypeToSuspend();
            Assert.True(Get<GameObject>(c, "durationObject").activeSelf);
            ugid.text = bob.Ugid.ToString(); duration.text = "2"; reason.text = "griefing";
            tool.UE_Apply();
            tool.UE_Apply();                  // double press while applying: ignored
            Assert.True(Wait(() => { lock (srv.State) return srv.Restrictions.Count > 0; }));
            var r = srv.Restrictions.Single();
            Assert.Equal(bob.Ugid, r.Ugid);
            Assert.False(r.Allowed);
            Assert.Equal("griefing", r.Note);
            Assert.InRange((DateTime.Parse(r.EndedAt).ToUniversalTime() - DateTime.UtcNow).TotalHours, 47, 49);
            EngineHost.RunFor(3f);
            Assert.True(Get<GameObject>(c, "successScreen").activeSelf);

            tool.UE_SwitchBanTypeToUnban();
            tool.UE_Apply();
            Assert.True(Wait(() => { lock (srv.State) return srv.Restrictions.All(x => x.Allowed); }));
        }
    }
}
