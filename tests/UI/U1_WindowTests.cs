/*
 * Exercises window and menu behaviour in a stepped engine world. It covers the window stack with
 * its escape-all and network-error handling, and the dialog box on the modal window, including
 * error dialogs and a fatal dialog raised from another thread. It also covers the loading spinner,
 * new-item alerts persisted in PlayerPrefs, kiosk notification billboards, navigation badges and
 * the wallet's sorting around currency modals. Tests build their components directly, fill private
 * serialized fields and nested holders by reflection, and advance frames with EngineHost before
 * asserting.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.UI
{
    public class U1_Tests : EngineTest
    {
        /// <summary>
        /// Empties both window stacks and drops the singleton instances of the modal window,
        /// level-up screen, dialog box and game state manager, so references left by an earlier
        /// test do not remain.
        /// </summary>
        static void ResetUi()
        {
            WindowManager.stack.Clear();
            WindowManager.nonWindowStack.Clear();
            SingleWindow<ModalWindow>.instance = null;
            SingleWindow<LevelUpScreen>.instance = null;
            SingleModalContent<DialogBox>.instance = null;
            SingleMonoBehaviour<GameStateManager>.instance = null;
        }

        [Fact]
        public void U1_WindowsPushAndPopOnTheStack()
        {
            ResetUi();
            var gsm = Add<GameStateManager>();
            // The level-up screen and modal window exist but are deactivated, so they are present
            // and hidden before the first frame.
            Add<LevelUpScreen>().gameObject.SetActive(false);
            var modal = Add<ModalWindow>();
            modal.gameObject.SetActive(false);
            var a = Add<Window>("A");
            var b = Add<Window>("B");
            // One frame lets the added components start before any window is pushed.
            EngineHost.Step(1);

            // Pushing the first window also turns the game state manager's menu flag on.
            a.Push();
            Assert.True(gsm.menuOn && a.IsOpen && a.gameObject.activeSelf);
            // Only the top window stays active: pushing B hides A.
            b.Push();
            Assert.True(b.IsOpen && !a.gameObject.activeSelf);
            a.Pop(); // not on top: ignored
            Assert.Equal(2, WindowManager.stack.Count);
            b.Pop();
            Assert.True(a.IsOpen && a.gameObject.activeSelf && !b.gameObject.activeSelf);
            // ReplaceTop swaps the current top, A, for B, so the stack holds one entry instead of
            // growing to two.
            b.ReplaceTop();
            Assert.Single(WindowManager.stack);
            Assert.True(b.IsOpen);
            b.Pop();
            Assert.False(WindowManager.hasOpenWindow || gsm.menuOn);

            // escape-all stops at a window that escape may not pop; a network error pops the top
            var c = Add<Window>("C");
            // Stack is A, B, C with C on top; with B barred from escape, escape-all pops C and
            // stops at B.
            a.Push(); b.Push(); c.Push();
            b.escapePopsThis = false;
            WindowManager.PopAllWindows();
            Assert.True(b.IsOpen && b.gameObject.activeSelf);
            // With A and B left, the network error pops only B, so A is again the one open window.
            WindowManager.NetworkErrorForWindows();
            Assert.True(a.IsOpen && WindowManager.stack.Count == 1);
        }

        // Escape-all meets a menu and a window destroyed while still on the stacks: they are popped, not spun on.
        [Fact]
        public void U1_EscapeAllPopsDestroyedWindows()
        {
            ResetUi();
            // A may not be popped by escape and B sits above it; a chat selection menu then goes
            // on the non-window stack.
            var a = Add<Window>("A"); var b = Add<Window>("B"); a.escapePopsThis = false;
            WindowManager.stack.Push(a); WindowManager.stack.Push(b);
            var menu = Add<global::UI.Systems.Social.Chat.ChatMessageSelectionHelper>(); WindowManager.PushWindowMenu(menu);
            // B and the menu are destroyed while the stacks still hold them.
            Object.DestroyImmediate(b.gameObject); Object.DestroyImmediate(menu.gameObject);
            // Escape-all runs on a task with a two-second limit, so a loop that kept meeting the
            // destroyed entries fails the test instead of hanging it.
            Assert.True(System.Threading.Tasks.Task.Run(WindowManager.PopAllWindows).Wait(2000));   // returns
            Assert.True(WindowManager.nonWindowStack.Count == 0 && a.IsOpen);
        }

        /// <summary>
        /// Creates the component on an object that has a RectTransform from the start, as UI
        /// objects need.
        /// </summary>
        static T Ui<T>(string name) where T : Component => new GameObject(name, typeof(RectTransform)).AddComponent<T>();

        /// <summary>
        /// Adds the component on a new child; SetParent with false keeps local values, so the child
        /// takes the parent's space.
        /// </summary>
        static T Child<T>(Component parent, string name) where T : Component
        {
            var c = new GameObject(name).AddComponent<T>();
            c.transform.SetParent(parent.transform, false);
            return c;
        }

        /// <summary>
        /// Builds a modal window whose gray bar, bottom bar and close button fields are filled,
        /// then deactivates it so it starts closed.
        /// </summary>
        ModalWindow MakeModal()
        {
            var modal = Add<ModalWindow>();
            Set(modal, "grayBar", new GameObject("gray"));
            Set(modal, "bottomBar", Child<ModalBottomBar>(modal, "bar"));
            Set(modal, "closeButton", Child<Button>(modal, "close"));
            modal.gameObject.SetActive(false);
            return modal;
        }

        [Fact]
        public void U1_DialogBoxModalAndSpinner()
        {
            ResetUi();
            var gsm = Add<GameStateManager>();
            Add<LevelUpScreen>().gameObject.SetActive(false);
            var modal = MakeModal();
            var dlg = Add<DialogBox>();
            // Each text and button field of the dialog gets its own child named after the field.
            foreach (var f in new[] { "messageField", "acceptLabel", "rejectLabel" }) Set(dlg, f, Child<TextMeshProUGUI>(dlg, f));
            foreach (var f in new[] { "acceptButton", "rejectButton" }) Set(dlg, f, Child<Button>(dlg, f));
            var win = Add<Window>("Shop");
            EngineHost.Step(1);
            win.Push();

            int yes = 0, no = 0;
            // No reject label is passed here; the asserts below show the dialog then labels its
            // reject button "No".
            dlg.Open("Buy?", () => yes++, "Yes", () => no++);
            Assert.True(modal.IsOpen && dlg.isOpen && win.gameObject.activeSelf); // modal keeps the window below shown
            Assert.Equal("Buy?", Get<TextMeshProUGUI>(dlg, "messageField").text);
            Assert.Equal("No", Get<TextMeshProUGUI>(dlg, "rejectLabel").text);
            // Accepting runs only the accept action, once, and closes both dialog and modal while
            // the shop window stays open.
            dlg.ExecuteOnAccept();
            Assert.Equal((1, 0), (yes, no));
            Assert.True(win.IsOpen && !dlg.isOpen && !modal.gameObject.activeSelf);

            // An error dialog blocks normal dialogs until it is answered
            dlg.OpenErrorDialog("Lost connection", () => yes++, "Retry", () => no++, "Quit");
            // This normal dialog comes while the error dialog is open: the message stays "Lost
            // connection", and accepting adds 1, not 10, so yes goes from 1 to 2.
            dlg.Open("Buy again?", () => yes += 10, "Yes");
            Assert.True(dlg.IsErrorAndOpen && modal.ErrorDialogIsOpen);
            Assert.Equal("Lost connection", Get<TextMeshProUGUI>(dlg, "messageField").text);
            // The error dialog shows without its reject button even though a reject action and
            // label were passed.
            Assert.False(Get<Button>(dlg, "rejectButton").gameObject.activeSelf);
            dlg.ExecuteOnAccept();
            Assert.Equal(2, yes);

            // Fatal from a worker thread opens at the next drain (NetworkManager.LateUpdate)
            SyncContext.Install();
            // After SyncContext.Install, DialogBox.Fatal is called from a separate thread.
            var worker = new System.Threading.Thread(() => DialogBox.Fatal("Corrupt save"));
            worker.Start();
            // Joining the worker first means the closed dialog at the next assert shows the call
            // was deferred, not still running.
            worker.Join();
            Assert.False(dlg.isOpen);
            // Update runs the queued work on the test thread; only then does the fatal dialog
            // open, with the modal's close button hidden.
            SyncContext.Update();
            Assert.True(dlg.IsErrorAndOpen && !modal.closeButton.gameObject.activeSelf);
            Assert.Equal("Corrupt save", Get<TextMeshProUGUI>(dlg, "messageField").text);
        }

        [Fact]
        public void U1_SpinnerAndAlerts()
        {
            ResetUi();
            // The spinner's singleton is cleared too, so the one created here is not confused with
            // an earlier test's.
            SingleMonoBehaviour<LoadingSpinner>.instance = null;
            var gsm = Add<GameStateManager>();
            var spinner = Ui<LoadingSpinner>("spinner");
            var icon = new GameObject("icon").AddComponent<RectTransform>();
            Set(spinner, "spinnerIcon", icon);
            var win = Ui<Window>("Store");
            // The window sits under a canvas object, so the spinner can be checked to move under
            // that same parent once the window is open.
            win.transform.SetParent(new GameObject("canvas").transform, false);
            Add<LevelUpScreen>().gameObject.SetActive(false);
            EngineHost.Step(1);
            Assert.False(spinner.gameObject.activeSelf); // hidden at Start
            win.Push();
            bool loaded = false;
            // loaded stays false here, so this first start would keep spinning on its own; the
            // plain start that follows replaces it.
            spinner.StartSpinner(() => loaded);
            spinner.StartSpinner();
            // About 0.35 seconds of frames is enough for the icon to have turned, seen through its
            // z angle.
            EngineHost.RunFor(0.35f);
            Assert.True(spinner.IsSpinning && spinner.transform.parent == win.transform.parent);
            Assert.NotEqual(0f, icon.localEulerAngles.z);
            spinner.StopSpinner(); // the restart replaced the first start, so one stop ends it
            Assert.False(spinner.IsSpinning || spinner.gameObject.activeSelf);
            // Started with the condition, which then turns true; within 0.4 seconds of frames the
            // spinner stops by itself.
            spinner.StartSpinner(() => loaded);
            loaded = true;
            EngineHost.RunFor(0.4f);
            Assert.False(spinner.IsSpinning);
            spinner.StartSpinner();
            // Turning menus off while the spinner runs; two frames later it has stopped.
            gsm.TurnOffMenus();
            EngineHost.Step(2);
            Assert.False(spinner.IsSpinning); // menus off hides and stops it

            // New-item alerts persist through PlayerPrefs
            NewAlertManager.SetState("skin_red", NewAlertState.Visited);
            // skin_red was set to Visited, while skin_blue was never set and reads as Unvisited.
            Assert.Equal(NewAlertState.Unvisited, NewAlertManager.GetState("skin_blue"));
            // Prefs are saved before the engine reset so the restarted world can read them back.
            PlayerPrefs.Save();
            EngineHost.Reset(); // restart: the alert is read back from the prefs file
            // The manager's private static dictionary is nulled by reflection, so the next query
            // cannot use the copy held in memory.
            typeof(NewAlertManager).GetField("newAlertsDictionary", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // Only skin_red was stored; reading skin_blue earlier did not create an entry for it.
            Assert.True(NewAlertManager.HasEntry("skin_red") && !NewAlertManager.HasEntry("skin_blue"));
            Assert.Equal(NewAlertState.Visited, NewAlertManager.GetState("skin_red"));
        }
            /// <summary>
            /// Builds a billboard with a RectTransform and CanvasGroup and makes it a prefab
            /// through EngineHost, for the manager to create notifications from.
            /// </summary>
            static NotificationBillboard Billboard(string name)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
            go.AddComponent<NotificationBillboard>();
            return EngineHost.MakePrefab(go).GetComponent<NotificationBillboard>();
        }

        [Fact]
        public void U1_KioskBillboardsFollowTheirTargets()
        {
            SingleMonoBehaviour<NotificationManager>.instance = null;
            // Both cameras are set statically; the manager is expected to use the UI camera, as
            // asserted below.
            CameraManager.camera = new GameObject("cam").AddComponent<Camera>();
            CameraManager.uiCamera = new GameObject("ui").AddComponent<Camera>();
            var level = ConstructionGameStateManager.level = new GameObject("level");
            // Places a voxel of the given type under the level object at a position; the manager
            // finds kiosks by type among these.
            VoxelData Voxel(VoxelType t, Vector3 at) { var v = new GameObject(t.ToString()).AddComponent<VoxelData>(); v.voxelType = t; v.transform.SetParent(level.transform); v.transform.position = at; return v; }
            Voxel(VoxelType.levelKiosk, new Vector3(0, 0, 5));
            var kiosk = Voxel(VoxelType.quickMatchKiosk, new Vector3(0, 0, 20));
            var nm = Ui<NotificationManager>("notifications");
            nm.gameObject.AddComponent<Canvas>(); var cg = nm.gameObject.AddComponent<CanvasGroup>();
            Set(nm, "notificationPrefab", Billboard("daldatec")); Set(nm, "upgradeNotificationPrefab", Billboard("upgrade"));

            Assert.Null(nm.AddNotification(NotificationType.FTUE, VoxelType.settingsKiosk, Vector3.zero)); // no such kiosk in the level
            // An FTUE notification on the quick-match kiosk is built from the upgrade prefab and
            // parented to the manager.
            var b = nm.AddNotification(NotificationType.FTUE, VoxelType.quickMatchKiosk, new Vector3(0, 5, 0));
            Assert.True(nm.HasNotifications() && b.transform.parent == nm.transform && b.name.StartsWith("upgrade"));
            Assert.Same(CameraManager.uiCamera, nm.camera);
            EngineHost.RunFor(0.5f); // fades in over its target: centred, above the middle
            var rt = (RectTransform)b.transform;
            // With the kiosk straight ahead at z 20, the billboard is centred across (anchor x
            // 0.5), above the middle (y over 0.6) and fully opaque after half a second.
            Assert.Equal(0.5f, rt.anchorMin.x, 3);
            Assert.True(rt.anchorMin.y > 0.6f && b.canvasGroup.alpha == 1f);
            kiosk.transform.position = new Vector3(30, 0, -20); // behind, to the right: slides to the right edge, faded
            EngineHost.RunFor(1f);
            // Behind and to the right, it sits near the right edge (anchor x between 0.9 and
            // 0.98), halfway up, and only partly faded.
            Assert.InRange(rt.anchorMin.x, 0.9f, 0.98f);
            Assert.Equal(0.5f, rt.anchorMin.y, 2);
            Assert.InRange(b.canvasGroup.alpha, 0.7f, 0.95f);
            // Turning notifications off sets the manager's canvas group alpha to 0.
            nm.ToggleNotifications(false);
            Assert.Equal(0f, cg.alpha);
            UnityEngine.Object.Destroy(kiosk.gameObject); // the target is gone: the billboard removes itself
            // Two frames let the billboard notice its destroyed target; a destroyed Unity object
            // compares as false, which the check on b relies on.
            EngineHost.Step(2);
            Assert.False(nm.HasNotifications() || b);
            // This notification type takes the other prefab, shown by the name prefix.
            var d = nm.AddNotification(NotificationType.Daldatec, VoxelType.levelKiosk, Vector3.zero);
            Assert.StartsWith("daldatec", d.name);
            nm.CheckForUpdates(); // restarts by clearing every billboard
            EngineHost.Step(1);
            Assert.False(nm.HasNotifications() || d);
        }

        [Fact]
        public void U1_NavigationBadgesRollUpToTheMainBadge()
        {
            // The panel is built on an inactive object, so its private component and event holders
            // can be filled by reflection before it is enabled.
            HUDBehaviour<NavigationPanel>.instance = null;
            var go = new GameObject("Nav"); go.SetActive(false);
            var nav = go.AddComponent<NavigationPanel>();
            // _components is of a nested type; Activator with nonPublic true can create it through
            // a non-public constructor.
            var c = System.Activator.CreateInstance(typeof(NavigationPanel).GetField("_components", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true);
            Set(nav, "_components", c);
            // Makes a badge child with one alert object, one count object and a count text, turns
            // count clamping on and stores it in the panel field named after it plus
            // NotificationBang.
            NotificationBang Bang(string n, int prio)
            {
                var bang = Child<NotificationBang>(nav, n); bang.Priority = prio;
                var bc = System.Activator.CreateInstance(typeof(NotificationBang).GetField("_components", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true);
                Set(bc, "alertGameObjects", new[] { new GameObject(n + "!") }); Set(bc, "countGameObjects", new[] { new GameObject(n + "#") });
                Set(bc, "countText", new GameObject(n + "t").AddComponent<TextMeshProUGUI>());
                Set(bang, "_components", bc); Set(bang, "_clampCount", true);
                Set(c, n + "NotificationBang", bang); return bang;
            }
            var bangs = new System.Collections.Generic.Dictionary<string, NotificationBang>();
            foreach (var n in new[] { "main", "map", "play", "inventory", "quests", "friends", "mail", "avatar", "build" }) bangs[n] = Bang(n, 1);
            foreach (var n in new[] { "container", "mainAlertContainer", "buildButton", "playEyeDrawContainer" }) Set(c, n, new GameObject(n));
            Set(nav, "_events", System.Activator.CreateInstance(typeof(NavigationPanel).GetField("_events", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true));
            // Each of the panel's three events gets an empty UnityEvent, so invoking one has no
            // listeners.
            foreach (var e in new[] { "onExpand", "onContract", "onReset" }) Set(Get<object>(nav, "_events"), e, new UnityEngine.Events.UnityEvent());
            // Activation makes the panel the HUD instance and hides the build button.
            go.SetActive(true);
            Assert.Same(nav, HUDBehaviour<NavigationPanel>.instance);
            Assert.False(Get<GameObject>(c, "buildButton").activeSelf); // hidden on enable

            // mail and friends report alerts (MailboxManager, FriendManagerView): the main badge lights while any is on
            GameObject Alert(string n) => Get<GameObject[]>(Get<object>(bangs[n], "_components"), "alertGameObjects")[0];
            // Mail and friends alerts both on: the main badge lights.
            nav.ShowAlertFor(NavigationNotificationType.Mail, true);
            nav.ShowAlertFor(NavigationNotificationType.Friends, true);
            Assert.True(bangs["main"].IsShowingAlert && Alert("mail").activeSelf && Alert("main").activeSelf);
            nav.ShowAlertFor(NavigationNotificationType.Mail, false);
            // Mail is off but friends is still on, so the main badge stays lit.
            Assert.True(bangs["main"].IsShowingAlert);
            // Suppressing clears every badge, friends and main included.
            nav.SuppressAllAlerts();
            Assert.False(bangs["main"].IsShowingAlert || Alert("friends").activeSelf);
            bangs["mail"].TryShowCount(12); // counts above 9 are clamped
            Assert.Equal("9+", Get<TextMeshProUGUI>(Get<object>(bangs["mail"], "_components"), "countText").text);
            nav.ShowAlertFor(NavigationNotificationType.Mail, true); // an alert hides the count
            var count = Get<GameObject[]>(Get<object>(bangs["mail"], "_components"), "countGameObjects")[0];
            // While the mail alert shows, its count object is hidden; turning the alert off shows
            // the count again.
            Assert.False(count.activeSelf);
            nav.ShowAlertFor(NavigationNotificationType.Mail, false);
            Assert.True(count.activeSelf);

            // the toggle collapses the bar, and only then shows the main badge container
            nav.UE_Toggle();
            // The first toggle shows the main alert container, and the second hides it again.
            Assert.True(Get<GameObject>(c, "mainAlertContainer").activeSelf);
            nav.UE_Toggle();
            Assert.False(Get<GameObject>(c, "mainAlertContainer").activeSelf);
        }
            /// <summary>
            /// The wallet's canvas order and container position follow what is open: a currency
            /// modal brings it to the front, and an error dialog sends it back.
            /// </summary>
            [Fact]
        public void U1_WalletComesToTheFrontForCurrencyModals()
        {
            ResetUi();
            HUDBehaviour<Wallet>.instance = null; HUDBehaviour<HUDBase>.instance = null;
            PersistantSingletonMonobehaviour<OvermapManager>.instance = null; SingleWindow<AvatarCustomizationController>.instance = null;
            SingleMonoBehaviour<MarketplaceController>.instance = null;
            NetworkManager.startMode = StartMode.preLobby; // in an outpost
            var gsm = Add<GameStateManager>();
            // Calls the private static generic Scene method of U4_Tests for the given type by
            // reflection, for the level-up screen and HUD base used here.
            object Scene(System.Type t) => typeof(U4_Tests).GetMethod("Scene", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(t).Invoke(null, null);
            ((Component)Scene(typeof(LevelUpScreen))).gameObject.SetActive(false);
            Add<AvatarCustomizationController>().gameObject.SetActive(false);
            var modal = MakeModal();
            var dlg = Add<DialogBox>();
            foreach (var f in new[] { "messageField", "acceptLabel", "rejectLabel" }) Set(dlg, f, Child<TextMeshProUGUI>(dlg, f));
            foreach (var f in new[] { "acceptButton", "rejectButton" }) Set(dlg, f, Child<Button>(dlg, f));
            Scene(typeof(HUDBase));
            var om = Add<OvermapManager>(); Child<OvermapView>(om, "view").gameObject.SetActive(false); // the map is hidden
            var market = Add<MarketplaceController>();
            // The currency modal is a child of the modal window and starts inactive; the
            // marketplace holds its CurrencyPurchaseModal.
            var currency = new GameObject("currencyModal"); currency.SetActive(false); currency.transform.SetParent(modal.transform);
            Set(market, "currencyPurchaseModal", currency.AddComponent<CurrencyPurchaseModal>());

            var go = new GameObject("Wallet"); go.SetActive(false);
            var wallet = go.AddComponent<Wallet>();
            // Creates one of the wallet's private nested holders by its field's type and stores it
            // on the wallet before activation.
            object New(string f) { var v = System.Activator.CreateInstance(typeof(Wallet).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true); Set(wallet, f, v); return v; }
            var c = New("_components"); var d = New("_data"); var e = New("_events");
            var canvas = go.AddComponent<Canvas>(); Set(c, "canvas", canvas);
            var box = Child<RectTransform>(wallet, "container"); box.anchoredPosition = new Vector2(10, -10);
            Set(c, "container", box.gameObject); Set(c, "containerRectTransform", box); Set(c, "cameraButton", new GameObject("camera"));
            var st = Child<Stimuli>(wallet, "stimuli");
            // An empty array of Stimuli's private StimuliAnimation type leaves it with no
            // animations to play.
            Set(st, "_stimuliAnimations", System.Array.CreateInstance(typeof(Stimuli).GetNestedType("StimuliAnimation", System.Reflection.BindingFlags.NonPublic), 0));
            Set(c, "stimuli", st);
            // This is the position the container should take when brought to the front.
            Set(d, "frontContainerPosition", new Vector2(0, 200));
            // Only onShowCompact gets a listener, which counts its calls in shown.
            int shown = 0; foreach (var n in new[] { "onShowCompact", "onCompactToAdvanced", "onAdvancedToCompact", "onCompactToHide" }) Set(e, n, new UnityEngine.Events.UnityEvent());
            Get<UnityEngine.Events.UnityEvent>(e, "onShowCompact").AddListener(() => shown++);
            go.SetActive(true);
            EngineHost.Step(1);
            // In the outpost, after one frame, the canvas is at order 3 on the Default layer and
            // the container and camera button show.
            Assert.Equal((3, "Default"), (canvas.sortingOrder, canvas.sortingLayerName));
            Assert.True(box.gameObject.activeSelf && Get<GameObject>(c, "cameraButton").activeSelf); // shown in the outpost

            // the currency modal over a window brings the wallet to the front
            var shop = Add<Window>("Shop"); shop.Push();
            // The currency modal opens over the shop window; after one frame the canvas is at
            // order 32767 on the Top layer.
            modal.gameObject.SetActive(true); currency.SetActive(true);
            EngineHost.Step(1);
            Assert.Equal((32767, "Top"), (canvas.sortingOrder, canvas.sortingLayerName));
            Assert.Equal(new Vector2(0, 200), box.anchoredPosition);
            Assert.False(Get<GameObject>(c, "cameraButton").activeSelf);
            // an error dialog sends it back, to where it was; the open menu hides it
            dlg.OpenErrorDialog("Purchase failed", () => { }, "OK");
            // After one frame the error dialog puts the canvas back at order 3 and the container
            // back at (10, -10); the open menu hides it.
            EngineHost.Step(1);
            Assert.Equal(3, canvas.sortingOrder);
            Assert.Equal(new Vector2(10, -10), box.anchoredPosition);
            Assert.False(box.gameObject.activeSelf);
            // In a match the wallet stays hidden even once the dialog, modal and shop all close.
            NetworkManager.startMode = StartMode.joinLevel; // in a match the wallet stays hidden
            dlg.ExecuteOnAccept(); currency.SetActive(false); modal.gameObject.SetActive(false); shop.Pop();
            EngineHost.Step(1);
            Assert.False(box.gameObject.activeSelf);
            // Moving the emote panel from Hide to Compact fires onShowCompact once.
            wallet.SetEmotePanelState(EmotePanelState.Hide, EmotePanelState.Compact);
            Assert.Equal(1, shown);
            // The start mode is static, so it is set to overmap at the end rather than leaving the
            // match mode for other tests.
            NetworkManager.startMode = StartMode.overmap;
        }
    }
}
