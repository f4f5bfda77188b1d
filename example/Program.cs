using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: does the engine's part for the game's first scene (SceneLoader and the managers its start-up
    /// waits for), starts the server stand-ins and steps the player loop until the game reaches the outpost lobby.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            EngineHost.LogToConsole = true;
            bool trace = Environment.GetEnvironmentVariable("EXAMPLE_TRACE") != null;
            if (trace) Application.logMessageReceivedThreaded += (c, st, t) => { if (t != LogType.Log) Console.Error.WriteLine(st); };
            var server = GameServer.Server.Start();

            // The additive scenes SceneLoader loads (their objects are not needed yet: the managers sit in the first scene).
            foreach (var name in new[] { "SceneLoader", "BlockLoader", "Login", "BlockDisplay", "AudioManager", "Background", "MountainDay" })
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

            // The first scene.
            EngineHost.Build(() =>
            {
                Add<SceneLoader>();
                Add<u.Server>();
                Add<u.SocketManager>();
                Set(Add<AssetBundleDownloadManager>(), "assetBundleMode", AssetBundleMode.NoBundles); // no bundles: art is absent
                Add<NetworkManager>();
                Add<LoginManager>();
                Add<GameStateManager>().hitEffectMelee = new[] { EngineHost.CreatePrefab("HitEffectMelee", typeof(ParticleSystem)) };
                Add<DataCollectionManager>();
                Add<Daldatec.Catalog.AvatarItemManager>();
                var profile = Add<PersonalProfileWidget>(); Fill(profile, profile.transform);
                var modal = Add<ModalWindow>(); Fill(modal, modal.transform);
                var market = Add<MarketplaceController>();
                Set(market, "m_currencyPurchaseModalPrefab", Prefab<CurrencyPurchaseModal>());
                Set(market, "m_purchaseConfirmModalPrefab", Prefab<PurchaseConfirmModal>());
                Set(market, "roleplaySetCompletionModalPrefab", Prefab<RoleplaySetCompletionModal>());
                Set(market, "multiPurchaseSuccessModalPrefab", Prefab<MultiPurchaseSuccessModal>());
                Set(market, "m_currencyPurchaseModalItemPrefab", Prefab<PurchasableDisplay>());
                Set(market, "m_purchaseConfirmModalItemPrefab", Prefab<PurchasableDisplay>());
            });

            // The player loop at real time (replies come in real time), until the game is in the outpost lobby.
            var clock = Stopwatch.StartNew();
            bool InOutpost() => GameStateManager.gameState == GameState.lobby && NetworkManager.isPreLobby;
            while (!InOutpost() && !EngineHost.QuitRequested && clock.Elapsed.TotalSeconds < 120)
            {
                var next = clock.Elapsed.TotalSeconds + EngineHost.FrameDeltaTime;
                EngineHost.Step();
                var wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            EngineHost.Step(2);
            bool ok = InOutpost();
            Console.WriteLine(ok ? "Reached the outpost lobby." : "The start did not reach the outpost lobby.");
            EngineHost.Quit();
            server.Stop();
            return ok ? 0 : 1;
        }

        static void Asset<T>(string path, Action<T> init) where T : ScriptableObject
        {
            var a = ScriptableObject.CreateInstance<T>();
            a.name = path.Substring(path.LastIndexOf('/') + 1);
            init(a);
            EngineHost.RegisterResource(path, a);
        }

        static T Prefab<T>() where T : Component
        {
            var c = EngineHost.CreatePrefab(typeof(T).Name, typeof(T)).GetComponent<T>();
            Fill(c, c.transform);
            return c;
        }

        // Gives a UI component its serialized parts as its prefab would: each empty component field (also inside a
        // nested parts object such as _components) gets a blank child object holding that component.
        static void Fill(object target, Transform parent, int depth = 0)
        {
            for (var t = target.GetType(); t != null && t.Assembly.GetName().Name == "Assembly-CSharp"; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(target) != null && !(f.GetValue(target) is UnityEngine.Object o && o == null)) { if (depth == 0 && f.FieldType.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && f.FieldType.IsSerializable && f.FieldType.Assembly == t.Assembly) Fill(f.GetValue(target), parent, 1); continue; }
                    if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.FieldType != typeof(Transform))
                        f.SetValue(target, new GameObject(f.Name, f.FieldType == typeof(RectTransform) ? new[] { typeof(RectTransform) } : new[] { typeof(RectTransform), f.FieldType }) { transform = { parent = parent } }.GetComponent(f.FieldType));
                    else if (depth == 0 && f.FieldType.IsClass && f.FieldType.IsSerializable && f.FieldType.Assembly == t.Assembly && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        var v = Activator.CreateInstance(f.FieldType); f.SetValue(target, v); Fill(v, parent, 1);
                    }
                }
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
