/*
 * Integration tests for the vending machine token flow, run against an in-process game server. The
 * main test seeds server-side prizes and player tokens, then builds the UI by hand: menu, token
 * view with slots, capsule presentation, rewards view, a capsule effect prefab and the local
 * player's capsule prop. It spends tokens through the buttons and checks the prop tint, the reward
 * panel texts and layout, the client token count, and the server's token and credit balances. The
 * other tests cover a rewards view that starts inactive and clicks on an empty or already spent
 * slot. Static singletons are cleared during setup and again in Dispose, so objects from one test
 * are not found by the next.
 */
using System.Linq;
using EvviNex.UI;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using M2 = Tests.Meta.M2_Tests;
using M5 = Tests.Meta.M5_Tests;
using T = TokenRecord.Type;

namespace Tests.Meta
{
    public class M3_CapsuleTests : EngineTest
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test starts its own server,
        /// which Dispose stops.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        public override void Dispose()
        {
            // Every static the tests assign is nulled here, so later lookups through these
            // singletons do not return objects that belonged to this test.
            PlayerCharacter.localInstance = null; SingleMonoBehaviour<DataCollectionManager>.instance = null; SingleMonoBehaviour<CameraManager>.instance = null; SingleMonoBehaviour<MobileScreenSpace>.instance = null;
            SingleWindow<VendingMachineMenu>.instance = null; SingleWindow<CapsulePresentation>.instance = null; M6_Tests.SetStatic<TokensView>("m_instance", null); M6_Tests.SetStatic<CapsuleRewardsView>("m_instance", null);
            InventoryManager.CurrencyRecordCache = null; srv.Stop(); M6_Tests.Clean(); base.Dispose();
        }

        /// <summary>
        /// The GameObject is created with a RectTransform, so when C is Transform or RectTransform
        /// the existing component is returned instead of adding a second one; passing false to
        /// SetParent keeps the local transform values.
        /// </summary>
        static C Child<C>(Component parent, string name) where C : Component
        {
            var go = new GameObject(name, typeof(RectTransform)); go.transform.SetParent(parent.transform, false);
            return go.GetComponent<C>() ?? go.AddComponent<C>();
        }

        /// <summary>
        /// A 1x1 sprite, only so the sprite fields are not left null.
        /// </summary>
        static Sprite Art() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

        /// <summary>
        /// The type and name fields are written through the Set helper; the capsule colour is what
        /// the machine later tints the player's prop with.
        /// </summary>
        static TokenData Data(T type, string label, Color capsule)
        {
            var d = ScriptableObject.CreateInstance<TokenData>();
            Set(d, "type", type); Set(d, "name", label); d.CapsuleColor = capsule; d.TokenSprite = Art();
            return d;
        }

        // A token slot as the vending machine prefab has it: a button with its icon and count.
        static E Slot<E>(Component parent, string name) where E : TokenUIElement
        {
            // The slot starts inactive, so only the token view decides which slots show; the test
            // checks activeSelf on them later.
            var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup)); go.transform.SetParent(parent.transform, false); go.SetActive(false);
            Child<Image>(go.transform, "icon"); Child<TextMeshProUGUI>(go.transform, "count").gameObject.AddComponent<NumberToText>();
            var e = go.AddComponent<E>();
            // GetComponentInChildren is called with true because the slot is still inactive, and
            // the icon image would otherwise be skipped.
            if (e is TokenButton b) b.Button.targetGraphic = go.GetComponentInChildren<Image>(true);
            return e;
        }

        [Fact]
        public void M3_SpendTokenPlaysCapsuleAndPresentsRewards()
        {
            // Prizes are keyed by the token type's integer value. A force-factor token pays two
            // currencies and a finders token pays one. The lock is taken because the server runs
            // alongside the test.
            lock (srv.State) { srv.TokenPrizes[(int)T.forceFactorCommon] = new() { JObject.FromObject(new { credit = 40, crystal = 3 }) }; srv.TokenPrizes[(int)T.findersFallsCommon] = new() { JObject.FromObject(new { credit = 25 }) }; }
            // Two force-factor tokens plus one finders token give the three tokens that CountAll
            // must reach below.
            var me = M5.SignIn(srv, "Ada", p => { p.Tokens[(int)T.forceFactorCommon] = 2; p.Tokens[(int)T.findersFallsCommon] = 1; });
            // The credit balance is read before any spend, as the baseline for the later credits +
            // 25 check.
            M5.Windows(); LoginManager.user.meta = new UserRecord.Meta(); long credits; lock (srv.State) credits = me.Credits;
            var tokenData = ScriptableObject.CreateInstance<TokenDataCollection>();
            Set(tokenData, "collection", new[] { Data(T.forceFactorCommon, "Force", Color.red), Data(T.findersFallsCommon, "Finders", Color.blue) });
            var currencies = ScriptableObject.CreateInstance<InventoryCurrencyDataCollection>();   // the wallet's token kinds
            // Each token type is cast by its numeric value to an InventoryCurrencyType.
            Set(currencies, "collection", new[] { T.forceFactorCommon, T.findersFallsCommon }.Select(t => { var c = ScriptableObject.CreateInstance<InventoryCurrencyData>(); Set(c, "type", (InventoryCurrencyType)t); c.PrimarySprite = Art(); return c; }).ToArray());
            SingleMonoBehaviour<DataCollectionManager>.instance = null; InventoryManager.CurrencyRecordCache = null;
            var dcm = Add<DataCollectionManager>(); Set(dcm, "tokenDataCollection", tokenData); Set(dcm, "inventoryCurrencyDataCollection", currencies);
            M6_Tests.SetStatic<TokensView>("m_instance", null); M6_Tests.SetStatic<CapsuleRewardsView>("m_instance", null);
            SingleWindow<VendingMachineMenu>.instance = null; SingleWindow<CapsulePresentation>.instance = null; SingleMonoBehaviour<MobileScreenSpace>.instance = null;
            // The camera manager is reset and then recreated through M5.Ui.
            SingleMonoBehaviour<CameraManager>.instance = null; M5.Ui<CameraManager>();

            // the local player holds the capsule prop the machine tints
            var pgo = new GameObject("me"); pgo.SetActive(false);
            // The player object is kept inactive while its components are attached.
            PlayerCharacter.localInstance = pgo.AddComponent<PlayerCharacter>(); PlayerCharacter.localInstance.photonView = pgo.AddComponent<Photon.Pun.PhotonView>();
            // A shader-less material is enough here, since the test only reads back the colour the
            // machine writes to it.
            var prop = Child<MeshRenderer>(pgo.transform, "Capsule"); prop.sharedMaterial = new Material((Shader)null);
            Set(PlayerCharacter.localInstance, "capsule", prop);

            // the capsule effect prefab: animator, capsule mesh, portal effect
            var fx = new GameObject("fx_capsule_rewards", typeof(Animator));
            var mesh = Child<MeshRenderer>(fx.transform, "capsule"); mesh.sharedMaterial = new Material((Shader)null);
            // The portal effect sits at CR_ZERO/CR_ROOT/EnterFX under the prefab root and starts
            // disabled.
            Child<Transform>(Child<Transform>(Child<Transform>(fx.transform, "CR_ZERO"), "CR_ROOT"), "EnterFX").gameObject.SetActive(false);
            EngineHost.MakePrefab(fx);

            VendingMachineMenu menu = null; CapsulePresentation pres = null; TokensView view = null; CapsuleRewardsView rewards = null; TokenButton[] buttons = null;
            EngineHost.Build(() =>
            {
                var screen = new GameObject("MobileScreenSpace", typeof(RectTransform)).AddComponent<MobileScreenSpace>();
                menu = M2.Fill(Child<VendingMachineMenu>(screen, "vending"), 1); menu.fxCapsuleRewards = fx;
                view = Child<TokensView>(menu, "tokens"); Set(menu, "tokensView", view); view.buttonsPanelGameObject = new GameObject("panel");
                // Three button slots but only two token kinds, so the third slot must stay hidden.
                buttons = Enumerable.Range(0, 3).Select(i => Slot<TokenButton>(view, "button" + i)).ToArray(); view.tokenButtons = buttons;
                view.tokenImages = Enumerable.Range(0, 3).Select(i => Slot<TokenImage>(view, "image" + i)).ToArray();
                pres = M2.Fill(Child<CapsulePresentation>(screen, "capsules"), 1);
                rewards = M2.Fill(Child<CapsuleRewardsView>(pres, "rewards"), 1); Set(pres, "capsuleRewardsView", rewards);
                // A NumberToText is added to any reward text without one, so the Get<NumberToText>
                // lookups in the assertions find it.
                foreach (var n in rewards.GetComponentsInChildren<TextMeshProUGUI>(true)) if (n.GetComponent<NumberToText>() == null) n.gameObject.AddComponent<NumberToText>();
            });
            // Both windows start closed, and Push opens them.
            menu.gameObject.SetActive(false); pres.gameObject.SetActive(false);
            Assert.Same(view, TokensView.instance);

            menu.Push(false);                                                      // walking up to the kiosk
            EngineHost.Step(3);
            // The client has not fetched any tokens yet, so the menu shows the empty label.
            Assert.Equal("YOU HAVE NO TOKENS", Get<TextMeshProUGUI>(menu, "buttonsLabelText").text);   // none known yet
            u.Server.GetPlayerTokens(u.Server.Refresh);                            // the session's token list
            // Three is the sum of the seeded counts, 2 + 1.
            Assert.True(N(() => TokenRecord.CountAll() == 3));
            // Reopening the menu rebuilds the slots from the fetched token list.
            menu.Pop(); menu.Push(false);
            EngineHost.Step(3);
            Assert.True(buttons[0].gameObject.activeSelf && buttons[1].gameObject.activeSelf && !buttons[2].gameObject.activeSelf);
            Assert.Equal("SELECT A TOKEN TO INSERT", Get<TextMeshProUGUI>(menu, "buttonsLabelText").text);

            // The blue tint expected next is the capsule colour given to the finders TokenData.
            buttons[1].OnTokenButtonClicked();                                     // a finders token: one credits reward
            Assert.True(N(() => !menu.IsOpen && PlayerCharacter.isInVendingAnimation));
            Assert.Equal(Color.blue, prop.sharedMaterial.GetColor(MaterialProp.Color));
            // Eleven seconds of simulated time cover the machine animation and the capsule
            // opening.
            EngineHost.RunFor(11f);                                                // the machine, then the capsule opening
            Assert.True(N(() => rewards.gameObject.activeSelf));
            Assert.True(pres.IsOpen && !PlayerCharacter.isInVendingAnimation && LoginManager.user.meta.VendingMachineNewUserExperienceCompleted());
            // With one reward only, the single credits panel shows, with header "CREDITS" and the
            // seeded amount of 25.
            Assert.Equal(("CREDITS", "25"), (Get<TextMeshProUGUI>(rewards, "rewardsHeaderText").text, Get<NumberToText>(rewards, "creditsCurrencyRewardAmountText").Text.text));
            Assert.True(Get<GameObject>(rewards, "creditsGameObject").activeSelf && !Get<GameObject>(rewards, "multipleRewardsParentGameObject").activeSelf);

            pres.Pop();                                                            // collect: back at the machine
            Assert.True(menu.IsOpen && !Get<GameObject>(rewards, "creditsGameObject").activeSelf);
            // Finders goes from 1 to 0 and the total from 3 to 2, so that kind's slot hides.
            Assert.True(N(() => TokenRecord.CountAll() == 2 && !buttons[1].gameObject.activeSelf));
            // The server must show the finders count at 0 and the balance raised by exactly the 25
            // from its prize.
            lock (srv.State) Assert.Equal((0, credits + 25), (me.Tokens[(int)T.findersFallsCommon], me.Credits));

            buttons[0].OnTokenButtonClicked();                                     // a force-factor token: credits and crystals together
            Assert.True(N(() => PlayerCharacter.isInVendingAnimation));
            Assert.Equal(Color.red, prop.sharedMaterial.GetColor(MaterialProp.Color));
            EngineHost.RunFor(11f);
            Assert.True(N(() => Get<GameObject>(rewards, "multipleRewardsParentGameObject").activeSelf));
            // Two currencies switch the view to the multiple-rewards layout, with 40 credits, 3
            // crystals and a spacing of 50.
            Assert.Equal(("YOUR REWARDS!", "40", "3", 50f), (Get<TextMeshProUGUI>(rewards, "rewardsHeaderText").text, Get<NumberToText>(rewards, "multipleRewardsCreditsAmountText").Text.text,
                Get<NumberToText>(rewards, "multipleRewardsCrystalsAmountText").Text.text, Get<HorizontalLayoutGroup>(rewards, "multipleRewardsHorizontalLayoutGroup").spacing));
            Assert.False(Get<GameObject>(rewards, "multipleRewardsWearablesGameObject").activeSelf || Get<GameObject>(rewards, "creditsGameObject").activeSelf);
            // Only one force-factor token is left of the original two.
            Assert.True(N(() => TokenRecord.CountAll() == 1));
        }

        // The reward view may come inactive: opening it for a capsule keeps the rewards just set up.
        [Fact]
        public void M3_InactiveRewardViewStillShowsTheReward()
        {
            M5.SignIn(srv, "Ada"); LoginManager.user.meta = new UserRecord.Meta();
            SingleWindow<CapsulePresentation>.instance = null; SingleMonoBehaviour<MobileScreenSpace>.instance = null; M6_Tests.SetStatic<CapsuleRewardsView>("m_instance", null);
            CapsulePresentation pres = null; CapsuleRewardsView rewards = null;
            EngineHost.Build(() =>
            {
                var screen = new GameObject("MobileScreenSpace", typeof(RectTransform)).AddComponent<MobileScreenSpace>();
                pres = M2.Fill(Child<CapsulePresentation>(screen, "capsules"), 1); rewards = M2.Fill(Child<CapsuleRewardsView>(pres, "rewards"), 1); Set(pres, "capsuleRewardsView", rewards);
                foreach (var n in rewards.GetComponentsInChildren<TextMeshProUGUI>(true)) if (n.GetComponent<NumberToText>() == null) n.gameObject.AddComponent<NumberToText>();
            });
            // The view is deactivated after building, so PopulatePresentation must reactivate it
            // without losing the rewards it set up.
            rewards.gameObject.SetActive(false);
            // One credits record of 25, so the single credits panel is expected rather than the
            // multiple-rewards one.
            pres.PopulatePresentation(new[] { new SpendTokenRecord { kind = "currency.credits", quantity = 25 } });
            EngineHost.RunFor(1f);
            Assert.True(rewards.gameObject.activeSelf && Get<GameObject>(rewards, "creditsGameObject").activeSelf);
        }

        [Fact]
        public void M3_EmptySlotOrSpentKindKeepsTheMachineUsable()
        {
            SingleWindow<VendingMachineMenu>.instance = null; SingleMonoBehaviour<MobileScreenSpace>.instance = null;
            var screen = new GameObject("MobileScreenSpace", typeof(RectTransform)).AddComponent<MobileScreenSpace>();
            var menu = M2.Fill(Child<VendingMachineMenu>(screen, "vending"), 1);
            // An empty list means the token data arrived and holds none of any kind.
            TokenRecord.all = new TokenRecord[0];                                  // the token list arrived: none of any kind left
            menu.ProcessTokenButtonClicked(Data(T.none, "", Color.clear));         // an empty slot
            menu.ProcessTokenButtonClicked(Data(T.findersFallsCommon, "Finders", Color.blue));   // a kind already spent
            // Only the spent kind sets this message, and it is built from the token's label
            // "Finders".
            Assert.Equal("No more Finders Tokens.", Get<TextMeshProUGUI>(menu, "buttonsLabelText").text);
            // Neither click may leave the menu non-interactable.
            Assert.True(menu.CanvasGroup.interactable);                            // another token can still be picked
        }

        /// <summary>
        /// Polls the condition through the shared network test helper until it holds, returning the
        /// result.
        /// </summary>
        static bool N(System.Func<bool> c) => Tests.Network.N1_Tests.Wait(c);
    }
}
