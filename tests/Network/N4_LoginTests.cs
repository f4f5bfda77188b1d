/*
 * Tests sign-in against an in-process game server: device-id login and relaunch, native account
 * login, remote-config gates that stop the launch, skill and account-age maths, email sign-in with
 * the creation form's checks, and the name screen. Static login, window and Firebase state is
 * cleared both when the test is built and after teardown, so no sign-in carries over. The shared
 * helpers build scene parts: Dialog adds the modal dialog and what closing it reaches, At finds or
 * creates objects along a path, Scene adds the managers that receive the player record, and Launch
 * adds the LoginManager and starts Firebase. The analytics tests reuse At and Scene.
 */
using System;
using System.IO;
using System.Linq;
using Firebase.RemoteConfig;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Network
{
    public class N4_Tests : EngineTest
    {
        /// <summary>
        /// One server per test instance, because xUnit builds a new instance for each test.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();

        /// <summary>
        /// Token, user, player, admin flag and skill override start empty so nothing signs in from
        /// an earlier test.
        /// </summary>
        public N4_Tests() { Forget(); LoginManager.token = null; LoginManager.user = default; LoginManager.player = null; LoginManager.isAdmin = false; LoginManager.skillOverride = 0; }

        /// <summary>
        /// Forget runs after base teardown as well, clearing what the teardown left behind.
        /// </summary>
        public override void Dispose() { srv.Stop(); base.Dispose(); Forget(); }

        static void Forget()
        {
            // Start mode returns to the overmap and the Google account is signed out.
            N3_Tests.Forget(); NetworkManager.startMode = StartMode.overmap; Google.GoogleSignIn.DeviceAccount = null; Google.GoogleSignIn.SignedIn = false;
            // Quit flags are cleared; with any of them set, a launch would begin in a quitting
            // state.
            StatisticsManager.isQuitting = StatisticsManager.tokenIsClosed = StatisticsManager.allowQuitting = false; SingleMonoBehaviour<StatisticsManager>.instance = null;
            WindowManager.stack.Clear(); SingleWindow<ModalWindow>.instance = null; SingleWindow<LevelUpScreen>.instance = null; SingleModalContent<DialogBox>.instance = null;
            SingleWindow<LoginMenuController>.instance = null; SingleWindow<GoogleAccountCreation>.instance = null;
            u.BellaRenFirebase.remoteConfigInitialized = u.BellaRenFirebase.dependenciesChecked = false;   // as at launch
        }

        // The scene's dialog (in the modal window) and boot screen (its tips off).
        internal static DialogBox Dialog()
        {
            // GameStateManager gets one melee hit-effect prefab. LevelUpScreen stays inactive; it
            // exists only because closing the dialog touches it.
            Add<GameStateManager>().hitEffectMelee = new[] { EngineHost.CreatePrefab("HitEffectMelee", typeof(ParticleSystem)) }; Add<LevelUpScreen>().gameObject.SetActive(false);
            // The modal window that holds the dialog is built inactive, as the scene holds it
            // closed.
            N3_Tests.Ui<ModalWindow>(_ => { }).gameObject.SetActive(false);
            At<SplashScreen>(new GameObject("SplashCanvas", typeof(Canvas)).transform, "Splash").enabled = false;
            return N3_Tests.Ui<DialogBox>(_ => { });
        }

        /// <summary>
        /// Null while the dialog is closed, so callers use ?. before reading the message.
        /// </summary>
        internal static string Text(DialogBox d) => d.isOpen ? Get<TextMeshProUGUI>(d, "messageField").text : null;

        // The object at a path below root (made as the prefab holds it), with component T.
        internal static T At<T>(Transform root, string path) where T : Component
        {
            // Each path segment is found under the current object or created there with a
            // RectTransform. Calls that share a prefix, such as the form rows, therefore reuse the
            // same parents.
            foreach (var n in path.Split('/'))
                root = root.Find(n) ?? new GameObject(n, typeof(RectTransform)) { transform = { parent = root } }.transform;
            // An existing component is returned; otherwise one is added, so repeated calls return
            // the same component.
            return root.GetComponent<T>() ?? root.gameObject.AddComponent<T>();
        }

        // The first scene starts Firebase (SceneLoader) and holds the LoginManager.
        static LoginManager Launch() { var lm = Add<LoginManager>(); u.BellaRenFirebase.InitializeFirebase(); return lm; }

        // The managers the sign-in hands the player record to.
        internal static void Scene()
        {
            // Catalog and marketplace singleton are reset first, so the new MarketplaceController
            // is the one the sign-in reaches.
            Tests.Meta.M6_Tests.ResetCatalog(); MarketplaceController.instance = null; Add<MarketplaceController>(); Add<u.Server>(); Add<Daldatec.Catalog.AvatarItemManager>();
            var d = ScriptableObject.CreateInstance<Daldatec.Catalog.AvatarDataDefaults>();   // the default outfit of a new account
            d.Body = ScriptableObject.CreateInstance<Daldatec.Catalog.BodyTypeData>();
            // Hair dye and skin color share one dye asset; any instance works for a new account.
            d.HairDye = d.SkinColor = ScriptableObject.CreateInstance<Daldatec.Catalog.DyeItemData>();
            // Registered under this resource path so that loading the defaults finds the asset
            // built here.
            EngineHost.RegisterResource("Data/AvatarDataDefaults", d);
            N3_Tests.Ui(typeof(PersonalProfileWidget));                             // with its portrait image
        }

        [Fact]
        public void N4_DeviceIdSignInStartsTheSession()
        {
            // Remote values as strings; once parsed at launch they become the matchmaking time and
            // lobby size checked below.
            FirebaseRemoteConfig.ServerValues["mmMaxTime"] = "45"; FirebaseRemoteConfig.ServerValues["commonsMaxPlayers"] = "12";
            Scene();
            var lm = Launch();
            // The LoginManager disables itself once sign-in finishes, so waiting on that as well
            // as the player record means the whole flow ran.
            Assert.True(N1_Tests.Wait(() => LoginManager.isLoggedIn && LoginManager.player != null && !lm.enabled));
            // The id file holds the device uuid; the server stores the identity under "hash:" plus
            // that uuid.
            var uuid = File.ReadAllText(LoginManager.idPath);
            int ugid;
            lock (srv.State) { ugid = srv.State.Identities["hash:" + uuid]; Assert.Equal(ugid, srv.State.ByToken(LoginManager.token).Ugid); }
            Assert.Equal(ugid, LoginManager.player.ugid);
            Assert.Equal((45, 12), (NetworkManager.maxTimeToMatchMake, NetworkManager.maxPlayersInLobby));   // remote tunables
            // The account was made today, so it falls in the day-0 cohort.
            Assert.True(LoginManager.IsD0 && LoginManager.canLogIn);

            // a player state goes to the player record's meta on the server
            LoginManager.AddPlayerState(PlayerState.SavedGizmo);
            Assert.True(LoginManager.HasPlayerState(PlayerState.SavedGizmo) && !LoginManager.HasPlayerState(PlayerState.DeployedGizmo));
            // The state's number shows up inside the server's meta text, so the check is a plain
            // substring match.
            Assert.True(N1_Tests.Wait(() => { lock (srv.State) return srv.State.Player(ugid).Meta.Contains(((int)PlayerState.SavedGizmo).ToString()); }));

            // the next launch finds the id file: the same account, no new one
            UnityEngine.Object.DestroyImmediate(lm.gameObject);
            LoginManager.token = null; LoginManager.user = default; LoginManager.player = null;
            lm = Launch();
            Assert.True(N1_Tests.Wait(() => LoginManager.isLoggedIn && !lm.enabled));
            Assert.Equal(ugid, LoginManager.ugid);
            // Exactly one hash identity, so the relaunch signed into the first account.
            lock (srv.State) Assert.Single(srv.State.Identities.Keys.Where(k => k.StartsWith("hash:")));
        }

        [Fact]
        public void N4_NativeAccountLoginHandsOverTheReply()
        {
            Add<u.Server>();
            // Hash login for the Google service with create set, under a fixed device hash.
            var form = new WWWForm(); form.AddField("service", "google"); form.AddField("method", "hash"); form.AddField("create", "true"); form.AddField("hash", "dev-1");
            Daldatec.HTTPResponse? reply = null;
            u.Server.NativeAccountLogin(form, r => reply = r);
            Assert.True(N1_Tests.Wait(() => reply != null));   // the sign-in reply itself, with the user body the sign-in reads
            // The reply's user field is JSON text, so the ugid is matched as a "ugid": substring.
            lock (srv.State) Assert.Contains("\"ugid\":" + srv.State.Identities["hash:dev-1"], u.ServerFBHelpers.GetN<Daldatec.String>(reply.Value, "user").Value.Value);
        }

        [Theory]
        [InlineData("currentVersionPH", "99.0.0", "new version")]
        [InlineData("serverMaintenance", "1", "Back at")]
        public void N4_RemoteConfigGatesStopTheSignIn(string key, string value, string shown)
        {
            // The maintenance message is a format string; the shown text is matched on its fixed
            // prefix only.
            FirebaseRemoteConfig.ServerValues[key] = value; FirebaseRemoteConfig.ServerValues["maintMsg"] = "Back at {0}";
            var dlg = Dialog(); Add<StatisticsManager>();
            Launch();
            // Twenty-five seconds of frames let remote config load and the gate act.
            EngineHost.RunFor(25);
            Assert.Contains(shown, Text(dlg));
            // The gate either asks the host to quit or goes through the statistics manager's quit
            // path.
            Assert.True(EngineHost.QuitRequested || StatisticsManager.isQuitting);
            Assert.False(LoginManager.isLoggedIn);
            // Only the version gate opens a URL; maintenance opens none.
            Assert.Equal(key == "currentVersionPH", EngineHost.OpenedURLs.Any());   // the update goes to the store
        }

        [Fact]
        public void N4_SkillAndDays()
        {
            LoginManager.player = new ServerPlayer { meta = new ServerPlayer.Meta() };
            // No kills returns the minimum skill rather than a ratio.
            Assert.Equal(LoginManager.minSkill, LoginManager.GetSkill());         // no kills yet
            LoginManager.player.meta.playerKills = 4; LoginManager.player.meta.deaths = 4;  // 16 kill points, 16 death points
            Assert.Equal(2f, LoginManager.GetSkill(), 4);
            // A nonzero override takes precedence over the computed skill.
            LoginManager.skillOverride = 3;
            Assert.Equal(3f, LoginManager.GetSkill());
            PlayerPrefs.DeleteKey("createdAt");
            // With no createdAt stored, the account counts as zero days old.
            Assert.Equal(0, LoginManager.GetDays());
            // Noon seven calendar days ago, so the day count is 7 whatever the current time of
            // day.
            PlayerPrefs.SetInt("createdAt", new u.SmallTime(DateTime.Now.Date.AddDays(-7).AddHours(12)));
            Assert.True(LoginManager.GetDays() == 7 && LoginManager.IsD7);
        }

        [Fact]
        public void N4_EmailSignInFromTheLoginWindow()
        {
            GameServer.PlayerRec mail;
            // A server player with email and password, reachable under an email identity key.
            lock (srv.State) { mail = srv.State.CreatePlayer("Mailer"); mail.Email = "ada@example.org"; mail.Pass = "secret"; srv.State.Identities["email:ada@example.org"] = mail.Ugid; }
            Scene(); Dialog();
            var login = Add<LoginMenuController>(); Set(login, "contentFields", At<RectTransform>(login.transform, "Content"));
            login.gameObject.SetActive(false);
            var lm = Launch();
            // Launch first signs in with the device id, which makes a different account from the
            // email one.
            Assert.True(N1_Tests.Wait(() => LoginManager.isLoggedIn && !lm.enabled));   // first the device account
            Assert.NotEqual(mail.Ugid, LoginManager.ugid);

            var acc = Add<AccountCreationController>(); acc.displayNameInput = Field(acc.transform, "Name"); acc.emailInput = Field(acc.transform, "Email");
            // One frame lets the controller's startup run before the window is opened.
            acc.genericError = new GameObject("Error"); EngineHost.Step(1);
            acc.OpenLoginWindow();
            Assert.True(login.IsOpen);
            // Padded with spaces; the saved email file shows that sign-in trims them.
            At<TMP_InputField>(login.transform, "PC/Content/Form/Email/InputComponents/Input").text = " ada@example.org ";
            At<TMP_InputField>(login.transform, "PC/Content/Form/Password/InputComponents/Input").text = "secret";
            login.LoginSubmit();
            Assert.True(N1_Tests.Wait(() => LoginManager.ugid == mail.Ugid && !login.IsOpen));   // signed in, the window closed
            Assert.Equal("ada@example.org", File.ReadAllText(LoginManager.emailPath));
            Assert.Equal("Mailer", LoginManager.player.name);

            // the creation form's checks
            acc.displayNameInput.text = ""; acc.emailInput.text = "";
            // Empty fields mark the name as required.
            acc.ValidateSubmission();
            Assert.Equal("This field is required.", Alert(acc.displayNameInput));
            acc.displayNameInput.text = "-."; acc.emailInput.text = "ada@example";
            acc.ValidateSubmission();
            Assert.Equal(2, Alert(acc.displayNameInput).Split('\n').Length);      // too short and a doubled symbol
            Assert.Equal("This is not a valid email address.", Alert(acc.emailInput));
            acc.displayNameInput.text = "Ada_B"; acc.emailInput.text = "ada@example.org";
            acc.ValidateSubmission();
            // A valid name and email set both flags and leave the email alert empty.
            Assert.True(Get<bool>(acc, "isDisplayNameValid") && Get<bool>(acc, "isEmailValid") && Alert(acc.emailInput) == "");
        }

        [Fact]
        public void N4_NameScreenChecksTheName()
        {
            GameServer.PlayerRec me;
            // A player named "Taken" already exists, so the lowercase "taken" below is still
            // reported as unavailable.
            lock (srv.State) { srv.State.CreatePlayer("Taken"); me = srv.State.CreatePlayer("Stock"); LoginManager.SetToken(srv.State.NewToken(me), true); }
            LoginManager.user = new UserRecord { ugid = me.Ugid }; LoginManager.player = new ServerPlayer { ugid = me.Ugid, name = "Stock" };
            var dlg = Dialog(); Add<u.Server>();
            var screen = Add<GoogleAccountCreation>(); var field = screen.DisplayNameInputField = At<TMP_InputField>(screen.transform, "Name");
            // The screen's canvas group is disabled while a request is pending; waiting for it to
            // turn interactable again means the reply has arrived.
            var group = screen.gameObject.AddComponent<CanvasGroup>(); Set(screen, "_canvasGroup", group);
            // One frame lets the screen fill in the current name.
            EngineHost.Step(1);
            Assert.Equal("Stock", field.text);                         // offered the current name
            (string name, string shown)[] cases = { ("   ", "Please enter a name"), ("taken", "unavailable"), ("x!", "too short or contains invalid") };
            // Each bad name waits for its dialog message and for the screen to come back, then
            // accepts the dialog to close it before the next case.
            foreach (var (name, shown) in cases)
            {
                field.text = name; screen.UE_Submit();
                Assert.True(N1_Tests.Wait(() => Text(dlg)?.Contains(shown) == true && group.interactable), name);
                dlg.ExecuteOnAccept();
            }
            // No rejected name reached the server.
            lock (srv.State) Assert.Equal("Stock", me.Name);
            screen.UE_GetRandomName();
            // The random name replaces the last typed text once the request returns.
            Assert.True(N1_Tests.Wait(() => field.text != "x!" && group.interactable));
            lock (srv.State) Assert.DoesNotContain(srv.State.Players.Values, p => p.Name == field.text);

            // a free name: saved, the account activated, the tutorial entered and the map loaded
            N3_Tests.Ui(typeof(CameraManager)); N3_Tests.Ui<global::UI.Systems.Social.Chat.ChatManager>(c => c._emojiDefinitions = new global::UI.Systems.Social.Chat.ChatManager.EmojiDefinition[0]);
            N3_Tests.Ui<NUXManager>(n => Set(n, "nUXSequence", new System.Collections.Generic.List<NUXTarget>())); var options = N3_Tests.Ui<OptionsManager>(_ => { });
            // Start-up flag set and restart flag cleared, so the restart seen below comes from
            // this submit.
            OvermapManager.IsStartup = true; GameStateManager.isRestarting = false; var free = field.text;
            screen.UE_Submit();
            Assert.True(N1_Tests.Wait(() => GameStateManager.isRestarting));
            lock (srv.State) Assert.Equal(free, me.Name);
            // The new name becomes the Photon nickname, the account is activated, and the overmap
            // start is no longer marked as start-up.
            Assert.Equal((free, "1", StartMode.overmap, false), (Photon.Pun.PhotonNetwork.NickName, LoginManager.user.activated_at, NetworkManager.startMode, OvermapManager.IsStartup));
            Assert.Equal("Username: " + free, Get<TextMeshProUGUI>(Get<object>(options, "_components"), "usernameText").text);
            // The pending exit-to-level routine is stopped so it does not run into the next test.
            Get<EvviNex.TRoutines.TRoutine>(SingleMonoBehaviour<GameStateManager>.instance, "exitToLevelTRoutine").Stop(); GameStateManager.isRestarting = false;
        }

        // A form row: group / error slot (with Alert) / input row (input, border, icon).
        static TMP_InputField Field(Transform form, string name)
        {
            // Alert text, border and icon are made under the row before the input, as the form
            // reads them.
            At<TextMeshProUGUI>(form, name + "/Slot/Alert/Text"); At<Image>(form, name + "/Slot/Row/Border"); At<Image>(form, name + "/Slot/Row/Icon");
            return At<TMP_InputField>(form, name + "/Slot/Row/Input");
        }

        /// <summary>
        /// Up two parents from the input (row, then slot) to reach that row's Alert text.
        /// </summary>
        static string Alert(TMP_InputField f) => f.transform.parent.parent.Find("Alert").GetComponentInChildren<TextMeshProUGUI>().text;
    }
}
