using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: does the engine's part for the game's first scene (SceneLoader and the managers its start-up
    /// waits for), starts the server stand-ins and steps the player loop until the game is playable in its first outpost.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            EngineHost.LogToConsole = true;
            EngineHost.DataRoot = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sandbox-example-" + Guid.NewGuid().ToString("N")); // a first launch
            bool trace = Environment.GetEnvironmentVariable("EXAMPLE_TRACE") != null;
            if (trace) Application.logMessageReceivedThreaded += (c, st, t) => { if (t != LogType.Log) Console.Error.WriteLine(st); };
            var server = GameServer.Server.Start();
            // The live server's outpost data that the start-up reads: the Finders Falls bee goal.
            server.OutpostRewards.Add(Newtonsoft.Json.Linq.JObject.FromObject(new { outpost = "lobby2", metric = "bees", tier = 0, goal = 50, rewards = new int[0] }));

            // The build's scenes, loaded additively (their objects are not needed: the managers sit in the first scene).
            foreach (var name in Enum.GetNames(typeof(BellaRenGlobalConsts.SceneType)))
                EngineHost.RegisterScene(name, () => { });

            // The data assets the start-up loads from Resources (blank where the art or data is absent).
            Asset<CurrencyData>("Data/Currency/Credits", c => { c.key = "credits"; c.label = "Credits"; });
            Asset<CurrencyData>("Data/Currency/Crystals", c => { c.key = "crystals"; c.label = "Crystals"; });
            Asset<Daldatec.Catalog.AvatarDataDefaults>("Data/AvatarDataDefaults", d =>
            {
                d.Body = ScriptableObject.CreateInstance<Daldatec.Catalog.BodyTypeData>();
                d.HairDye = ScriptableObject.CreateInstance<Daldatec.Catalog.DyeItemData>();
                d.SkinColor = ScriptableObject.CreateInstance<Daldatec.Catalog.DyeItemData>();
            });
            Asset<ChatColorData>("Data/Templates/ChatColors", c => Set(c, "Colors", new[] { "admin", "friend", "group", "notification", "player", "stranger" }
                .Select(id => new UI.Systems.Social.Chat.ChatColor { id = id }).ToList()));
            Asset<Daldatec.Catalog.DyeItemData>("Data/DyeItems/Default", d => d.friendlyId = 1);   // the dye every look falls back to

            // The outpost levels the build carries in StreamingAssets (blank: the level data is absent).
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FileLocations.LevelPathLobby("")));
            for (int i = 0; i < UGen.lobbyCount; i++)
                GameArchive.SaveArchive(FileLocations.LevelPathLobby(UGen.GetLobbyLevelName(i)), new byte[0], new GameObject("level"), new u.UGWMeta());

            // The first scene.
            EngineHost.Build(() =>
            {
                Add<SceneLoader>();
                Add<u.Server>();
                Add<u.SocketManager>();
                Set(Add<AssetBundleDownloadManager>(), "assetBundleMode", AssetBundleMode.NoBundles); // no bundles: art is absent
                Add<NetworkManager>();
                Add<LoginManager>();
                new GameObject("SpawnPoint") { tag = "SpawnPoint" };   // the construction area's built-in spawn
                Add<SelectionStateManager>();
                Ui<SaveLoadManager>().bowlingManager = Prefab<BowlingManager>().gameObject; // the outposts' bowling lane
                var game = Ui<GameStateManager>();
                game.hitEffectMelee = new[] { EngineHost.CreatePrefab("HitEffectMelee", typeof(ParticleSystem)) };
                game.constructionObject = Ui<ConstructionGameStateManager>().gameObject;
                Ui<DataCollectionManager>();
                Add<Daldatec.Catalog.AvatarItemManager>();
                var profile = Add<PersonalProfileWidget>(); Fill(profile, profile.transform);
                var modal = Add<ModalWindow>(); Fill(modal, modal.transform); Ui<DialogBox>(modal.transform);
                var market = Add<MarketplaceController>();
                Set(market, "m_currencyPurchaseModalPrefab", Prefab<CurrencyPurchaseModal>());
                Set(market, "m_purchaseConfirmModalPrefab", Prefab<PurchaseConfirmModal>());
                Set(market, "roleplaySetCompletionModalPrefab", Prefab<RoleplaySetCompletionModal>());
                Set(market, "multiPurchaseSuccessModalPrefab", Prefab<MultiPurchaseSuccessModal>());
                Set(market, "m_currencyPurchaseModalItemPrefab", Prefab<PurchasableDisplay>());
                Set(market, "m_purchaseConfirmModalItemPrefab", Prefab<PurchasableDisplay>());
                // The overmap, its HUD and the managers the outpost start-up calls.
                var overmap = Ui<OvermapManager>();
                var view = Ui<OvermapView>(overmap.transform);
                var nodes = new[] { OvermapOutpostType.None, OvermapOutpostType.Toybox }.Select(o => Child(o == OvermapOutpostType.None ? "Commons" : o.ToString(), view.transform, typeof(OvermapNode))
                    .GetComponent<OvermapNode>()).ToArray();   // the commons and the first outpost
                nodes[1].OutpostType = OvermapOutpostType.Toybox;
                foreach (var n in nodes) n.NodeType = OvermapNodeType.Commons;
                Set(view, "overmapNodes", nodes);
                Ui<SplashScreen>(Ui<Canvas>().transform);
                foreach (var t in new[] { typeof(Wallet), typeof(NUXManager), typeof(HUDBase), typeof(CameraManager), typeof(UI.Systems.Social.Chat.ChatManager), typeof(Controller), typeof(HUDFindersFalls), typeof(NavigationPanel), typeof(SkidMarkManager), typeof(UndoStack),
                    typeof(DebrisHandler), typeof(UndoController), typeof(NewtonVR.NVRPlayer), typeof(HUDTutorial), typeof(NPCManager), typeof(MatchPrologue), typeof(EnterNewCommonsView), typeof(MusicManager), typeof(ScoreManager) })
                    Ui(t);
                // The windows, closed, as the scene's WindowLoader makes them from their prefabs.
                var windows = Add<WindowLoader>();
                windows.windowParent = windows.transform;
                windows.windowList = new System.Collections.Generic.List<Window>();
                foreach (var t in new[] { typeof(GalleryMenuController), typeof(BuildIndexController), typeof(EventBanner), typeof(AvatarCustomizationController),
                    typeof(EndOfMatchRewardsManager), typeof(QuestView), typeof(InventoryGadgetInfoMenuController), typeof(GizmoInspector), typeof(MailboxManager),
                    typeof(PersonalProfileView), typeof(LoginCalendar), typeof(LoginCalendarWheel), typeof(PregameMultiplayer), typeof(MobileLobbyMenuController), typeof(NPCDialogueView),
                    typeof(LevelUpScreen), typeof(InventoryMenuController), typeof(RateUsMenu), typeof(OutpostMiniGameEndOfWeek) })
                {
                    var w = EngineHost.CreatePrefab(t.Name, typeof(RectTransform), t);
                    Fill(w.GetComponent(t), w.transform);
                    w.SetActive(false);
                    windows.windowList.Add((Window)w.GetComponent(t));
                }
                Set(Ui<ConstructionManager>().gameObject.AddComponent<Photon.Pun.PhotonView>(), "viewIdField", 1); // the scene's networked object
                // The block and network prefabs: blank blocks (the art is absent) and the player characters.
                Ui<PrefabLoader>();
                Ui<MinimapController>(null, m => Set(m, "mapSymbolPrefab", Prefab<MinimapElement>().gameObject));
                var pool = Ui<u.PhotonPool>();
                foreach (var name in new[] { "PlayerCharacter", "PlayerCharacterFemale" })
                {
                    var p = EngineHost.CreatePrefab(name, typeof(Photon.Pun.PhotonView), typeof(Rigidbody), typeof(CapsuleCollider), typeof(PlayerAvatar), typeof(PlayerCharacter));
                    Path(p.transform, "Avatar_Mesh/Avatar_Animator", typeof(Animator), typeof(AtlasAvatarTextures));
                    p.GetComponent<PlayerAvatar>().meshes = Enumerable.Range(0, 11).Select(i => Path(p.transform, "Avatar_Mesh/Part" + i, typeof(SkinnedMeshRenderer))
                        .GetComponent<SkinnedMeshRenderer>()).ToList();   // the body parts, blank
                    p.GetComponent<PlayerAvatar>().meshes.ForEach(m => { m.sharedMaterial = new Material((Shader)null); m.sharedMesh = new Mesh(); });
                    Path(p.transform, "Avatar_Mesh/Avatar_Animator/GR_R_HAND/Bazooka_Offset/MeleeHammerA");
                    pool.prefabs.Add(p);
                }
                // The nameplate each character gets from the UI manager.
                var bar = EngineHost.CreatePrefab("Healthbar", typeof(HealthbarBillboard));
                Path(bar.transform, "Contents/MeterElement/Background", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                Fill(bar.GetComponent<HealthbarBillboard>(), bar.transform);
                Ui<UIManager>(null, ui => Set(ui, "healthbarPrefab", bar.GetComponent<HealthbarBillboard>()));
            });

            // The player loop at real time (replies come in real time), until the local player plays in the outpost.
            var clock = Stopwatch.StartNew();
            bool InOutpost() => NetworkManager.isPreLobby && PlayerCharacter.localInstance != null && GameStateManager.gameState == GameState.destruction;
            while (!InOutpost() && !EngineHost.QuitRequested && clock.Elapsed.TotalSeconds < 120)
            {
                var next = clock.Elapsed.TotalSeconds + EngineHost.FrameDeltaTime;
                EngineHost.Step();
                var wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            EngineHost.RunFor(2);   // the outpost's entry routines run on
            bool ok = InOutpost();
            Console.WriteLine(ok ? "Reached the outpost: playing." : "The start did not reach the outpost.");
            EngineHost.Quit();
            server.Stop();
            try { System.IO.Directory.Delete(EngineHost.DataRoot, true); } catch (System.IO.IOException) { }
            return ok ? 0 : 1;
        }

        static void Asset<T>(string path, Action<T> init) where T : ScriptableObject
        {
            var a = (T)Activator.CreateInstance(typeof(T), true);   // as loaded: its fields are set before OnEnable
            a.name = path.Substring(path.LastIndexOf('/') + 1);
            init(a);
            typeof(T).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(a, null);
            EngineHost.RegisterResource(path, a);
        }

        static T Prefab<T>() where T : Component
        {
            var c = EngineHost.CreatePrefab(typeof(T).Name, typeof(T)).GetComponent<T>();
            Fill(c, c.transform);
            return c;
        }

        // Gives a component its serialized parts as its scene or prefab would: empty strings, arrays and lists (one blank
        // sprite where art is listed), the nested [Serializable] parts objects, blank materials and data assets, and a
        // blank child object for each empty GameObject or component field (filled the same way, two levels down).
        // Prefab fields stay empty unless set above.
        static void Fill(object target, Transform parent, int depth = 0)
        {
            for (var t = target.GetType(); t != null && t.Assembly.GetName().Name == "Assembly-CSharp"; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.IsInitOnly) continue;
                    var v = f.GetValue(target); var ft = f.FieldType;
                    bool part = (ft.IsClass || ft.IsValueType && !ft.IsEnum && !ft.IsPrimitive) && ft.IsSerializable && (ft.Assembly == t.Assembly || typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(ft)) && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && !ft.IsArray;
                    if (v is UnityEngine.Object o ? o != null : v != null) { if (part) { Fill(v, parent, depth); if (ft.IsValueType) f.SetValue(target, v); } continue; }
                    if (ft == typeof(Sprite[])) f.SetValue(target, new[] { Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero) });   // blank art
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (depth > 2) continue;
                    else if (ft == typeof(GameObject)) { if (!f.Name.ToLowerInvariant().Contains("prefab")) f.SetValue(target, Child(f.Name, parent)); }
                    else if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft == typeof(Material)) f.SetValue(target, new Material((Shader)null) { name = f.Name });
                    else if (ft == typeof(Gradient) || ft == typeof(AnimationCurve)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (ft == typeof(Transform)) f.SetValue(target, Child(f.Name, parent).transform);
                    else if (ft == typeof(UnityEngine.UI.Graphic)) f.SetValue(target, Child(f.Name, parent, typeof(UnityEngine.UI.Image)).GetComponent(ft));
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                    {
                        var c = Child(f.Name, parent, ft).GetComponent(ft); f.SetValue(target, c); Fill(c, c.transform, depth + 1);
                        if (c is Renderer r) r.sharedMaterial = new Material((Shader)null);
                    }
                    else if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract)
                    {
                        var so = ScriptableObject.CreateInstance(ft); so.name = f.Name; f.SetValue(target, so); Fill(so, parent, depth + 1);
                    }
                    else if (part && ft.GetConstructor(Type.EmptyTypes) != null) { v = Activator.CreateInstance(ft); f.SetValue(target, v); Fill(v, parent, depth); }
                }
        }

        static GameObject Child(string name, Transform parent, Type t = null) =>
            new GameObject(name, t == null || t == typeof(RectTransform) ? new[] { typeof(RectTransform) } : new[] { typeof(RectTransform), t }) { transform = { parent = parent } };

        // A scene object holding T with its serialized parts filled.
        static T Ui<T>(Transform parent = null, Action<T> init = null) where T : Component
        {
            var c = Child(typeof(T).Name, parent, typeof(T)).GetComponent<T>();
            init?.Invoke(c);
            Fill(c, c.transform);
            return c;
        }
        static Component Ui(Type t) { var c = Child(t.Name, null, t).GetComponent(t); Fill(c, c.transform); return c; }

        // The child object at a path of names under root, made with the given components at its end.
        static GameObject Path(Transform root, string path, params Type[] components)
        {
            foreach (var name in path.Split('/')) root = root.Find(name) ?? new GameObject(name) { transform = { parent = root } }.transform;
            foreach (var t in components) root.gameObject.AddComponent(t);
            return root.gameObject;
        }

        static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

        // Sets a serialized field as the scene file would.
        static void Set(object target, string field, object value)
        {
            FieldInfo f = null;
            for (var t = target.GetType(); t != null && f == null; t = t.BaseType) f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            f.SetValue(target, value);
        }
    }
}
