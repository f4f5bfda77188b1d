/*
 * Wraps the client's server calls in Unity coroutines or TRoutines, using two request paths. The
 * JSON path builds a ServerRequest<T> whose full URL is the base picked by GetURL<T> from T's
 * attributes plus the endpoint, and its handlers get a typed result or an ErrorMap. The
 * FlatBuffers path passes a relative endpoint, raw bytes, headers and ServerFlags to
 * ServerRequestFB.Send, then decodes one to four FlatBuffer tables from the same HTTPResponse for
 * the success handler. The feature methods below fill WWWForm fields, build player paths from
 * LoginManager state and pick one of these paths. RefreshPlayer pushes a decoded player response
 * into LoginManager, MarketplaceController, InventoryManager and UI. Coroutine variants run on the
 * shared Server instance, so that object must exist when they are called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Newtonsoft.Json;
using Daldatec;
using FlatBuffers;
using System.Linq;
using EvviNex.TRoutines;
using EvviNex;

namespace u
{
    /// <summary>
    /// Every member is static. The singleton instance is used only to host coroutines through
    /// StartCoroutine, so those requests stop along with Unity's coroutines when that object is
    /// deactivated or destroyed.
    /// </summary>
    public class Server : SingleMonoBehaviour<Server>
    {
        // String constants.
        public const bool isQA = false;
        public const bool isAlphaOrQA = false;
        public const string domain = "sandboxgame.example";
        public const string domainV0 = ".sandboxgame.example/v0/";
        public const string domainV1 = ".sandboxgame.example/v1/";
        public const string domainV2 = ".sandboxgame.example/v2/";

        public static string serverSuffix = "";
        public static int contextPort = 10800;
        /// <summary>
        /// Service base URLs, one per host and API version. GetURL&lt;T&gt; picks among them for
        /// JSON requests. Each ends in a slash so an endpoint such as "arena/12" can be appended
        /// directly.
        /// </summary>
        public static string auth = $"https://auth{serverSuffix}" + domainV0;
        public static string game = $"https://game{serverSuffix}" + domainV0;
        public static string gameV1 = $"https://game{serverSuffix}" + domainV1;
        public static string email = $"https://email{serverSuffix}" + domainV0;
        public static string admin = $"https://admin{serverSuffix}" + domainV0;
        public static string inventory = $"https://inventory{serverSuffix}" + domainV0;
        public static string marketplace = $"https://marketplace{serverSuffix}" + domainV0;
        public static string player = $"https://player{serverSuffix}" + domainV0;
        public static string progression = $"https://progression{serverSuffix}" + domainV0;
        public static string progressionV1 = $"https://progression{serverSuffix}" + domainV1;
        public static string social = $"https://social{serverSuffix}" + domainV0;
        public static string socialV1 = $"https://social{serverSuffix}" + domainV1;
        public static string socialV2 = $"https://social{serverSuffix}" + domainV2;
        /// <summary>
        /// Takes game's value at initialization into a separate field, so reassigning game
        /// afterwards doesn't change catalog.
        /// </summary>
        public static string catalog = game;
        /// <summary>
        /// Host name only, with no scheme or path, unlike the HTTP bases above; the port is kept
        /// separately in contextPort.
        /// </summary>
        public static string socketHost = "context" + serverSuffix +".sandboxgame.example";

        /// <summary>
        /// Store name placed into the skus/, items/ and dlc/ endpoints, giving for example
        /// "skus/googleplay".
        /// </summary>
        public static string platform { get { return "googleplay"; } }

        // Flags
        public static ServerFlags GameGET      { get { return ServerFlags.GET; } }
        /// <summary>
        /// Preset ServerFlags combinations per service and verb, ready to pass as the flags
        /// argument of the FlatBuffers calls. The GET presets include ServerFlags.GET. Most POST
        /// presets name a single service bit, while GamePOST is ServerFlags.none and so adds
        /// nothing.
        /// </summary>
        public static ServerFlags GamePOST     { get { return ServerFlags.none; } }
        
        /// <summary>
        /// Bits are combined with |, so several travel together; InventoryGET sets auth, admin and
        /// GET at once.
        /// </summary>
        public static ServerFlags InventoryGET  { get { return ServerFlags.auth | ServerFlags.admin | ServerFlags.GET; } }
        public static ServerFlags InventoryPOST { get { return ServerFlags.inventory; } }
        
        public static ServerFlags MarketplaceGET  { get { return ServerFlags.gameV1 | ServerFlags.admin | ServerFlags.GET; } }
        public static ServerFlags MarketplacePOST { get { return ServerFlags.marketplace; } }
        
        public static ServerFlags PlayerGET  { get { return ServerFlags.auth | ServerFlags.gameV1 | ServerFlags.admin | ServerFlags.GET; } }
        public static ServerFlags PlayerPOST { get { return ServerFlags.player; } }
        
        public static ServerFlags ProgressionGET  { get { return ServerFlags.progression | ServerFlags.GET; } }
        public static ServerFlags ProgressionPOST { get { return ServerFlags.progression; } }
        
        public static ServerFlags SocialGET  { get { return ServerFlags.auth | ServerFlags.progression | ServerFlags.GET; } }
        public static ServerFlags SocialPOST { get { return ServerFlags.social; } }



        /// <summary>
        /// Chooses a JSON base URL by testing T's custom attributes in this fixed order and
        /// stopping at the first match. A type with none of the listed attributes gets game. A type
        /// marked with both ResponseAuth and ResponseAdmin gets auth, because ResponseAdmin is
        /// tested last. Reordering the chain therefore changes where such types are sent.
        /// </summary>
        private static string GetURL<T>()
        {
            var url = game;
            if (Attribute.IsDefined(typeof(T), typeof(ResponseAuth)))
                url = auth;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponseEmail)))
                url = email;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponseInventory)))
                url = inventory;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponseMarketplace)))
                url = marketplace;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponsePlayer)))
                url = player;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponseProgression)))
                url = progression;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponseProgressionV1)))
                url = progressionV1;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponseSocial)))
                url = social;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponseSocialV1)))
                url = socialV1;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponseSocialV2)))
                url = socialV2;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponseGameV1)))
                url = gameV1;
            else if (Attribute.IsDefined(typeof(T), typeof(ResponseAdmin)))
                url = admin;
            return url;
        }

        /// <summary>
        /// Starts the request's own SubmitRequest enumerator on the Server instance. Nothing here
        /// adds a base URL, so the request object alone decides where it goes. U is the success
        /// payload type, tied to T by the ServerRequest&lt;U&gt; constraint; C# infers both from
        /// the request and the handler.
        /// </summary>
        internal static Coroutine Send<T, U>(T request, Action<U> successHandler = null, Action<ErrorMap> errorHandler = null, bool isBlocking = false) where T : ServerRequest<U>
        {
            return instance.StartCoroutine(request.SubmitRequest(successHandler, errorHandler, isBlocking));
        }

        /// <summary>
        /// Same as Send&lt;T, U&gt;, but drives the enumerator through TRoutine.Start instead of
        /// the instance's StartCoroutine and returns the TRoutine handle.
        /// </summary>
        internal static TRoutine SendAsTRoutine<T, U>(T request, Action<U> successHandler = null, Action<ErrorMap> errorHandler = null, bool isBlocking = false) where T : ServerRequest<U>
        {
            return TRoutine.Start(request.SubmitRequest(successHandler, errorHandler, isBlocking), true);
        }

        /// <summary>
        /// JSON path with a form: the address is GetURL&lt;T&gt;() + endpoint, so the type of the
        /// handler decides the host. For example, a T carrying ResponsePlayer with endpoint
        /// "player/7/tokens" yields player + "player/7/tokens".
        /// </summary>
        public static Coroutine Send<T>(string endpoint, WWWForm form, Action<T> successHandler = null, Action<ErrorMap> errorHandler = null, bool isBlocking = false)
        {
            return Send<ServerRequest<T>, T>(new ServerRequest<T>(GetURL<T>() + endpoint, form), successHandler, errorHandler, isBlocking);
        }

        public static Coroutine Send<T>(string endpoint, Action<T> successHandler = null, Action<ErrorMap> errorHandler = null, bool isBlocking = false)
        {
            // Form-less variant: builds the request with a null form and starts it directly on the
            // instance.
            return instance.StartCoroutine(new ServerRequest<T>(GetURL<T>() + endpoint, null).SubmitRequest(successHandler, errorHandler, isBlocking));
        }
        
        public static TRoutine SendAsTRoutine<T>(string endpoint, Action<T> successHandler = null, Action<ErrorMap> errorHandler = null, bool isBlocking = false)
        {
            // TRoutine counterparts of the two JSON Send<T> overloads; they resolve the URL with
            // GetURL<T> in the same way.
            return SendAsTRoutine<ServerRequest<T>, T>(new ServerRequest<T>(GetURL<T>() + endpoint, null), successHandler, errorHandler, isBlocking);
        }

        public static TRoutine SendAsTRoutine<T>(string endpoint, WWWForm form, Action<T> successHandler = null, Action<ErrorMap> errorHandler = null, bool isBlocking = false)
        {
            return SendAsTRoutine<ServerRequest<T>, T>(new ServerRequest<T>(GetURL<T>() + endpoint, form), successHandler, errorHandler, isBlocking);
        }

        /// <summary>
        /// Non-generic form for calls with no typed payload. It always prefixes game, skips GetURL
        /// and reports success as NullResponse. A call whose handler argument is an untyped null
        /// binds here rather than to Send&lt;T&gt;, because T can't be inferred from null.
        /// </summary>
        public static Coroutine Send(string endpoint, WWWForm form = null, Action<NullResponse> successHandler = null, Action<ErrorMap> errorHandler = null, bool isBlocking = false)
        {
            return instance.StartCoroutine(new ServerRequest<NullResponse>(game + endpoint, form).SubmitRequest(successHandler, errorHandler, isBlocking));
        }

        #region Flatbuffers

        /// <summary>
        /// FlatBuffers GET: sends no body or headers and ORs ServerFlags.GET into the caller's
        /// flags, so callers only add service bits such as ServerFlags.player.
        /// </summary>
        public static Coroutine Get(string endpoint, Action<HTTPResponse> successHandler, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false)
        {
            return instance.StartCoroutine(ServerRequestFB.Send(endpoint, _postData: null, _headers: null, flags | ServerFlags.GET, successHandler, errorHandler, isBlocking));
        }

        public static TRoutine GetAsTRoutine(string endpoint, Action<HTTPResponse> successHandler, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false)
        {
            return TRoutine.Start(ServerRequestFB.Send(endpoint, _postData: null, _headers: null, flags | ServerFlags.GET, successHandler, errorHandler, isBlocking), true);
        }

        /// <summary>
        /// FlatBuffers post of a WWWForm. It reads form.data and form.headers, so form must not be
        /// null. flags | ServerFlags.none equals flags, so the caller's bits pass through as given.
        /// </summary>
        public static Coroutine Post(string endpoint, WWWForm form, Action<HTTPResponse> successHandler = null, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false)
        {
            return instance.StartCoroutine(ServerRequestFB.Send(endpoint, form.data, form.headers, flags | ServerFlags.none, successHandler, errorHandler, isBlocking));
        }

        public static TRoutine PostAsTRoutine(string endpoint, WWWForm form, Action<HTTPResponse> successHandler = null, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false)
        {
            return TRoutine.Start(ServerRequestFB.Send(endpoint, form.data, form.headers, flags | ServerFlags.none, successHandler, errorHandler, isBlocking), true);
        }

        /// <summary>
        /// Wraps the success handler so the response is decoded as FlatBuffer table T via
        /// ServerFBHelpers.Get&lt;T&gt;. successHandler?.Invoke skips evaluating its arguments when
        /// the handler is null, so fire-and-forget calls do no decoding. flags pass unchanged, so a
        /// GET must include ServerFlags.GET itself, as Get&lt;T&gt; does.
        /// </summary>
        public static Coroutine Send<T>(string endpoint, byte[] postData, Dictionary<string, string> headers, Action<T> successHandler, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false) where T : struct, IFlatbufferObject
        {
            return instance.StartCoroutine(ServerRequestFB.Send(endpoint, postData, headers, flags, http => { successHandler?.Invoke(ServerFBHelpers.Get<T>(http)); },
                                                                    errorHandler, isBlocking));
        }

        public static TRoutine SendAsTRoutine<T>(string endpoint, byte[] postData, Dictionary<string, string> headers, Action<T> successHandler, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false) where T : struct, IFlatbufferObject
        {
            return TRoutine.Start(ServerRequestFB.Send(endpoint, postData, headers, flags, http => { successHandler?.Invoke(ServerFBHelpers.Get<T>(http)); },
                                                                    errorHandler, isBlocking), true);
        }

        /// <summary>
        /// The multi-table variants read two, three or four root types out of the one HTTPResponse,
        /// in type-argument order, and hand them to the handler together.
        /// </summary>
        public static Coroutine Send<T, U>(string endpoint, byte[] postData, Dictionary<string, string> headers, Action<T, U> successHandler = null, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false)
                where T : struct, IFlatbufferObject where U : struct, IFlatbufferObject
        {
            return instance.StartCoroutine(ServerRequestFB.Send(endpoint, postData, headers, flags, http => { successHandler?.Invoke(ServerFBHelpers.Get<T>(http), ServerFBHelpers.Get<U>(http)); },
                                                                    errorHandler, isBlocking));
        }

        public static Coroutine Send<T, U, V>(string endpoint, byte[] postData, Dictionary<string, string> headers, Action<T, U, V> successHandler = null, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false)
                where T : struct, IFlatbufferObject where U : struct, IFlatbufferObject where V : struct, IFlatbufferObject
        {
            return instance.StartCoroutine(ServerRequestFB.Send(endpoint, postData, headers, flags, http => { successHandler?.Invoke(ServerFBHelpers.Get<T>(http), ServerFBHelpers.Get<U>(http), ServerFBHelpers.Get<V>(http)); },
                                                                    errorHandler, isBlocking));
        }

        public static Coroutine Send<T, U, V, W>(string endpoint, byte[] postData, Dictionary<string, string> headers, Action<T, U, V, W> successHandler = null, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false)
                where T : struct, IFlatbufferObject where U : struct, IFlatbufferObject where V : struct, IFlatbufferObject where W : struct, IFlatbufferObject
        {
            return instance.StartCoroutine(ServerRequestFB.Send(endpoint, postData, headers, flags, http => { successHandler?.Invoke(ServerFBHelpers.Get<T>(http), ServerFBHelpers.Get<U>(http), ServerFBHelpers.Get<V>(http), ServerFBHelpers.Get<W>(http)); },
                                                                    errorHandler, isBlocking));
        }

        /// <summary>
        /// Unpacks a WWWForm into bytes and headers for the byte-array Send&lt;T&gt;.
        /// UpdateCharacter reaches this overload because it passes an Action&lt;int, string&gt;
        /// error handler together with flags.
        /// </summary>
        public static Coroutine Send<T>(string endpoint, WWWForm form, Action<T> successHandler = null, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false) where T : struct, IFlatbufferObject
        {
            return Send<T>(endpoint, form.data, form.headers, successHandler, errorHandler, flags, isBlocking);
        }

        public static Coroutine Get<T>(string endpoint, Action<T> successHandler, Action<int, string> errorHandler = null, ServerFlags flags = ServerFlags.none, bool isBlocking = false) where T : struct, IFlatbufferObject
        {
            // Typed FlatBuffers GET: null body and headers, with the GET bit added to flags.
            return Send<T>(endpoint, null, null, successHandler, errorHandler, flags | ServerFlags.GET, isBlocking);
        }
        #endregion // FlatBuffers

        #region Authentication
        /// <summary>
        /// Native login posts the form to the relative "auth" endpoint on the FlatBuffers path with
        /// ServerFlags.auth and isBlocking set. The raw HTTPResponse goes to the handler.
        /// </summary>
        public static void NativeAccountLogin(WWWForm data, Action<HTTPResponse> successHandler, Action<int, string> errorHandler = null)
        {
            Post("auth", data, successHandler, errorHandler, ServerFlags.auth, isBlocking: true);
        }

        /// <summary>
        /// Google login uses the JSON path instead. With Action&lt;LoginManager.UserData&gt; and
        /// Action&lt;ErrorMap&gt; the call binds to Send&lt;T&gt;(endpoint, form, ...), so
        /// GetURL&lt;LoginManager.UserData&gt; picks the base, and the trailing true is isBlocking.
        /// </summary>
        public static void GoogleLogin(WWWForm data, Action<LoginManager.UserData> successHandler, Action<ErrorMap> errorHandler = null)
        {
            Send("auth", data, successHandler, errorHandler, true);
        }
        #endregion




        /// <summary>
        /// Builds an arena search form and posts it to "arenas/search" on the JSON path, with the
        /// host chosen by LevelPostResponse's attributes.
        /// </summary>
        public static TRoutine PostSearchArena(SearchArenasData data, Action<LevelPostResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("time_period", data.TimePeriod);
            form.AddField("sort_order", data.SortOrder);

            if (LoginManager.isAdmin)
            {
                form.AddField("status", data.Status);       // admins can search for all content statuses.
            }
            else
            {
                form.AddField("status", "published");       // non-admins can only search for published content.
            }

            string searchString = data.SearchString;
            // Strings that UGen.IsNullOrEmpty flags are also sent, so only short non-empty strings
            // are dropped: "ab" is omitted, while "abc" is sent.
            if (UGen.IsNullOrEmpty(searchString) || searchString.Length >= 3)   // only send the search string if it's 3 characters or more.
            {
                form.AddField("search_string", searchString);
            }
            form.AddField("page", data.Page.ToString());

            // Each tag becomes its own repeated "tag" field, so tags {"pvp","race"} add two fields
            // with that name. The null test in the loop condition skips the loop when Tags is
            // null.
            for (int i = 0; data.Tags != null && i < data.Tags.Length; i++)
            {
                form.AddField("tag",  data.Tags[i]);
            }

            return SendAsTRoutine<LevelPostResponse>("arenas/search", form, successHandler, errorHandler);
        }

        public static TRoutine GetCurrentPlayerArenas(Action<SaveLoadManager.LevelResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // Reads LoginManager.ugid at call time to build the path; ugid 7 gives
            // "player/7/arenas".
            return SendAsTRoutine<SaveLoadManager.LevelResponse>("player/" + LoginManager.ugid + "/arenas", successHandler, errorHandler);
        }

        public static TRoutine GetArenaById(int id, Action<SaveLoadManager.SingleLevelResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // The id is appended as text, so id 15 requests "arena/15" on the base chosen for
            // SingleLevelResponse.
            return SendAsTRoutine<SaveLoadManager.SingleLevelResponse>("arena/" + id, successHandler, errorHandler);
        }

        #region Player

        public static Coroutine GetPlayerRecordX(Action<HTTPResponse> successHandler, Action<int, string> errorHandler = null)
        {
            // The interpolation holds the constant 0, so this always requests "player/0", with
            // ServerFlags.player alongside the GET bit.
            return Get($"player/{0}", successHandler, errorHandler, ServerFlags.player);
        }

        public static Coroutine GetPlayerRecord(int userId, Action<HTTPResponse> successHandler, Action<int, string> errorHandler = null)
        {
            return Get($"player/{userId}", successHandler, errorHandler, ServerFlags.player);
        }

        public static Coroutine GetPlayerRecord(Action<HTTPResponse> successHandler, Action<int, string> errorHandler = null)
        {
            // Current-user variant: forwards LoginManager.user.ugid to the overload above.
            return GetPlayerRecord(LoginManager.user.ugid, successHandler, errorHandler);
        }

        /// <summary>
        /// Converts an optional FlatBuffer loadout list into records. An absent list gives null.
        /// Otherwise the array has RecordsLength slots, and a missing entry leaves its slot null:
        /// three records with the second absent give [record, null, record].
        /// </summary>
        static private InventoryLoadoutRecord[] Translate(Loadouts? _records)
        {
            if (_records.HasValue)
            {
                Loadouts records = _records.Value;
                InventoryLoadoutRecord[] rs = new InventoryLoadoutRecord[records.RecordsLength];
                for (int i = 0; i < rs.Length; i++)
                {
                    rs[i] = records.Records(i).HasValue ? new InventoryLoadoutRecord(records.Records(i).Value) : null;
                }
                return rs;
            }
            return null;
        }

        /// <summary>
        /// Gates DebugRefreshPlayer; the numbered labels passed to it mark the order of the stages
        /// in RefreshPlayer.
        /// </summary>
        static bool isDebugRefreshPlayer = false;

        static void DebugRefreshPlayer(string message)
        {
            if (isDebugRefreshPlayer)
            {
            }
        }
        /// <summary>
        /// Applies one player response to client state in a fixed order. The Player and Characters
        /// tables are decoded first, and a new ServerPlayer is built. Loadouts, DLCs, emojis,
        /// emotes, the character, currencies and wearables then go to their owners. Inventory, DLC
        /// purchasables, parent verification, friends lists and the portrait are refreshed last.
        /// Later steps read state set by earlier ones, so moving steps can feed stale values
        /// forward.
        /// </summary>
        public static void RefreshPlayer(HTTPResponse http)
        {
            DebugRefreshPlayer("1-RefreshPlayer");
            
            Player playerFB = ServerFBHelpers.Get<Player>(http);

            DebugRefreshPlayer("2-RefreshPlayer");

                Characters charFB = ServerFBHelpers.Get<Characters>(http);

            DebugRefreshPlayer("3-RefreshPlayer");

            // The previous LoginManager.player is passed to the constructor together with the new
            // table, and CombinePlayerStates then runs on the rebuilt object.
            LoginManager.player = new ServerPlayer(playerFB, LoginManager.player);
            LoginManager.player.CombinePlayerStates();

            DebugRefreshPlayer("4-RefreshPlayer");

            // load gadgets and gizmo loadout
            if (playerFB.GadgetLoadouts > 0)
            {
                DebugRefreshPlayer("5-RefreshPlayer");

                // Gadget loadouts are read only when the player table reports a positive count;
                // otherwise InventoryManager isn't called from here. GetN returns a nullable
                // table, and Translate turns it into records or null.
                var _gadgets = ServerFBHelpers.GetN<Loadouts>(http, "gadget_loadouts");

                DebugRefreshPlayer("6-RefreshPlayer");

                InventoryManager.GetCurrentGadgetLoadoutFromServer(Translate(_gadgets));
            }

            DebugRefreshPlayer("7-RefreshPlayer");

            if (playerFB.GizmoLoadouts > 0)
            {
                DebugRefreshPlayer("8-RefreshPlayer");

                // Gizmo loadouts follow the same rule as gadgets, keyed by "gizmo_loadouts" and
                // gated on a positive GizmoLoadouts count.
                var _gizmos = ServerFBHelpers.GetN<Loadouts>(http, "gizmo_loadouts");

                DebugRefreshPlayer("9-RefreshPlayer");

                InventoryManager.GetCurrentGizmoLoadoutFromServer(Translate(_gizmos));
            }

            DebugRefreshPlayer("10-RefreshPlayer");

            // Grab all DLCs
            var _dlc_owned = ServerFBHelpers.GetN<OwnedDLCs>(http, "dlc_owned");
            // dlc_owned is optional in the response. When present, each list entry is cast to int,
            // and the array replaces MarketplaceController.instance.dlc_owned.
            if (_dlc_owned.HasValue)
            {
                DebugRefreshPlayer("11-RefreshPlayer");

                var dlc_owned = _dlc_owned.GetValueOrDefault();
                int[] dlc = new int[dlc_owned.ListLength];

                DebugRefreshPlayer("12-RefreshPlayer");

                for (int i = 0; i < dlc.Length; ++i)
                    dlc[i] = (int)dlc_owned.List(i);

                DebugRefreshPlayer("13-RefreshPlayer");

                MarketplaceController.instance.dlc_owned = dlc;
            }

            DebugRefreshPlayer("14-RefreshPlayer");

            // Grab emojis
            var _emojis = ServerFBHelpers.GetN<Emojis>(http);
            // GetValueOrDefault yields a default struct when the table is absent, but emojis is
            // read only inside the HasValue branch.
            Emojis emojis = _emojis.GetValueOrDefault();
            if (_emojis.HasValue)
            {
                DebugRefreshPlayer("15-RefreshPlayer");

                string[] ids = new string[emojis.RecordsLength];

                DebugRefreshPlayer("16-RefreshPlayer");

                for (int i = 0; i < ids.Length; ++i)
                {
                    // Records(i).Value throws InvalidOperationException for a missing entry, so
                    // every emoji record in the list must be present.
                    ids[i] = emojis.Records(i).Value.Id;
                }
                DebugRefreshPlayer("17-RefreshPlayer");

                MarketplaceController.instance.SetOwnedEmojis(ids);
            }

            // Grab emotes
            var _emotes = ServerFBHelpers.GetN<Emotes>(http);
            Emotes emotes = _emotes.GetValueOrDefault();
            if (_emotes.HasValue)
            {
                DebugRefreshPlayer("18-RefreshPlayer");

                string[] ids = new string[emotes.RecordsLength];

                DebugRefreshPlayer("19-RefreshPlayer");

                for (int i = 0; i < ids.Length; ++i)
                {
                    // Same rule as for emojis: each emote record must be present for .Value to
                    // succeed.
                    ids[i] = emotes.Records(i).Value.Id;
                }

                DebugRefreshPlayer("20-RefreshPlayer");

                MarketplaceController.instance.SetOwnedEmotes(ids);
            }

            DebugRefreshPlayer("21-RefreshPlayer");

            // Hide unpurchased emotes in the emote selectors
            if (HUDBehaviour<EmotePanel>.instance != null)
            {
                // Runs only when an EmotePanel exists, and only after SetOwnedEmojis and
                // SetOwnedEmotes have run in this call. One combined owned list then hides
                // unpurchased entries in both the selfie camera and the panel.
                string[] ownedEmojisAndEmotes = MarketplaceController.instance.GetOwnedEmojisAndEmotes();
                SelfieCameraController.instance.HideUnpurchasedEmojis(ownedEmojisAndEmotes);
                HUDBehaviour<EmotePanel>.instance.HideUnpurchasedEmojis(ownedEmojisAndEmotes);
            }

            // Finish translating player record
            if (charFB.CharsLength > 0 && charFB.Chars(0).HasValue)
                LoginManager.SetCharacter(charFB.Chars(0).Value);
            else
                LoginManager.CharacterHasBeenSet();

            // Currencies are read from the rebuilt LoginManager.player, so these calls must stay
            // after the ServerPlayer is constructed above.
            MarketplaceController.instance.SetCredits(LoginManager.player.credits);
            MarketplaceController.instance.SetCrystals(LoginManager.player.crystals);

            // Grab wearables
            var _wearables = ServerFBHelpers.GetN<PlayerVariantIDsList>(http);
            // For a nullable struct, != null is the HasValue test, and the cast then unwraps it.
            if (_wearables != null)
            {
                PlayerVariantIDsList wearables = (PlayerVariantIDsList)_wearables;
                WearablesRecord allwearables = new WearablesRecord();

                allwearables.dyes = new int[wearables.DyesLength];
                for (int i = 0; i < allwearables.dyes.Length; ++i)
                {
                    // Dyes arrive as strings and are parsed to ints, so "12" becomes 12. int.Parse
                    // throws FormatException on any non-numeric entry, which ends the rest of
                    // RefreshPlayer.
                    allwearables.dyes[i] = int.Parse(wearables.Dyes(i));
                }

                allwearables.variants = new string[wearables.VariantsLength];
                for (int i = 0; i < allwearables.variants.Length; ++i)
                {
                    allwearables.variants[i] = wearables.Variants(i);
                }

                MarketplaceController.instance.SetOwnedWearables(allwearables);
            }


            InventoryManager.UpdateInventory(InventoryType.Currency);

            // The DLC purchasable refresh waits until the marketplace holds sku records, so it is
            // skipped for responses that arrive before the sku list is loaded.
            if (MarketplaceController.instance != null && MarketplaceController.instance.skuRecords != null)
            {
                MarketplaceDLCPurchasable.RefreshAll();
            }

            // Only a protection window that exists and is active re-checks parent verification.
            if (SingleWindow<YoungUserProtectionManager>.instance != null && SingleWindow<YoungUserProtectionManager>.instance.active)
            {
                SingleWindow<YoungUserProtectionManager>.instance.RefreshParentVerified();
            }
                
            SocialServer.RefreshFriendsLists();

            // Update UI
            PersonalProfileWidget.instance?.PopulatePortrait();



            
        }

        #endregion

        #region Character

        /// <summary>
        /// Flags for character posts on the FlatBuffers path.
        /// </summary>
        const ServerFlags CHARACTER_POST      = ServerFlags.player;

        /// <summary>
        /// Adds only the arguments given as non-null, so an omitted one adds no field. appearance
        /// is serialized with Json.NET. The path uses LoginManager.ugid and
        /// LoginManager.character.id. The call binds to the FlatBuffers Send&lt;T&gt; that takes a
        /// WWWForm, so Daldatec.Character is decoded as a FlatBuffer table.
        /// </summary>
        public static Coroutine UpdateCharacter(Action<Daldatec.Character> successHandler, Action<int, string> errorHandler = null, 
                                                string name = null, AvatarOutfitData appearance = null, string meta = null, string avatar_key = null)
        {
            WWWForm form = new WWWForm();
            if (name != null)           form.AddField("name", name);
            if (appearance != null)     form.AddField("appearance", JsonConvert.SerializeObject(appearance));
            if (meta != null)           form.AddField("meta", meta);
            if (avatar_key != null)     form.AddField("avatar_key", avatar_key);


            if (LoginManager.user.isActivated)
            {
                // bool.ToString gives "False" or "True", so ToLower is needed to send "false" or
                // "true"; activated users send no_metrics=false.
                form.AddField("no_metrics", false.ToString().ToLower());
            }
            else
            {
                form.AddField("no_metrics", true.ToString().ToLower());
            }

            return Send<Daldatec.Character>($"player/{LoginManager.ugid}/character/{LoginManager.character.id}/update", form, successHandler, errorHandler, CHARACTER_POST);
        }

        public static void Refresh(Daldatec.Character data)
        {
            // Hands a decoded character to LoginManager.SetCharacter.
            LoginManager.SetCharacter(data);
        }

        #endregion


        #region Admin

        /// <summary>
        /// Admin post on the FlatBuffers path with ServerFlags.admin and no handlers. The ugid
        /// field is added only when ugid is positive, but the path always carries it: ugid 0 posts
        /// to "player/0/level/modify" with no ugid field.
        /// </summary>
        public static Coroutine ModifyLevel(int level, string fake, int ugid)
        {
            WWWForm form = new WWWForm();

            form.AddField("level", level);
            form.AddField("fake", fake);

            if (ugid > 0) form.AddField("ugid", ugid);

            return Post($"player/{ugid}/level/modify", form, null, null, ServerFlags.admin);
        }

        public static Coroutine UpdateMeta(ServerPlayer player, int ugid)
        {
            WWWForm form = new WWWForm();
            // Serializes the player's meta with its ToJson and posts it under ServerFlags.player
            // to the given ugid's update path, with no handlers.
            form.AddField("meta", player.meta.ToJson());
            return Post($"player/{ugid}/update", form, null, null, ServerFlags.player);
        }

        public static Coroutine GetTraits(Action<TraitsResponse> successHandler, Action<ErrorMap> errorHandler = null)
        {
            // Binds to the form-less Send<T> with T inferred as TraitsResponse, so
            // GetURL<TraitsResponse> picks the host.
            return Send("traits", successHandler, errorHandler);
        }

        public static Coroutine ModifyWearables(int variant, int ugid)
        {
            WWWForm form = new WWWForm();

            form.AddField("variant", variant);

            if (ugid > 0) form.AddField("ugid", ugid);

            // The cast fixes T as AdminPOST so the form-taking JSON Send<T> is chosen and
            // GetURL<AdminPOST> picks the host. A bare null would bind to the non-generic Send,
            // which always uses game.
            return Send($"player/{ugid}/wearable/{variant}/give", form, (Action<AdminPOST>)null);
        }
           
        public static Coroutine ModifyCurrency(string type, string method, int amount, int ugid)
        {
            WWWForm form = new WWWForm();

            form.AddField("method", method);
            form.AddField("amount", amount);
            form.AddField("type", type);

            if (ugid > 0) form.AddField("ugid", ugid);

            // Same AdminPOST pattern as ModifyWearables, with method, amount and type fields; ugid
            // is again added to the form only when positive.
            return Send($"player/{ugid}/currency/modify", form, (Action<AdminPOST>)null);
        }

        public static Coroutine ModifyTokens(int type, int ugid, Action<ModifyTokensResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();

            form.AddField("type", type);

            if (ugid > 0) form.AddField("ugid", ugid);

            // Uses the request-object overload, so ModifyTokensRequest, not GetURL, determines the
            // address; U is inferred from the handler as ModifyTokensResponse.
            return Send(new ModifyTokensRequest(form), successHandler, errorHandler);
        }
                
        #endregion


        #region Tokens

        public static TRoutine GetPlayerTokens(Action<TokensResponse> successHandler, Action<ErrorMap> errorHandler = null, bool isBlocking = false)
        {
            // T is inferred as TokensResponse from the handler, and isBlocking is passed through.
            return SendAsTRoutine("player/" + LoginManager.ugid + "/tokens", successHandler, errorHandler, isBlocking);
        }

        public static void Refresh(TokensResponse data)
        {
            // Stores the returned token list through TokenRecord.Set.
            TokenRecord.Set(data.tokens);
        }


        public static TRoutine PostSpendPlayerTokens(int tokenType, Action<SpendTokensResponse> successHandler = null, Action<ErrorMap> errorHandler = null, bool isBlocking = false)
        {
            WWWForm form = new WWWForm();
            form.AddField("token", tokenType);

            // Sends the token type as the "token" field to the current player's spend path.
            return SendAsTRoutine($"player/{LoginManager.ugid}/tokens/spend", form, successHandler, errorHandler, isBlocking);
        }


        public static Coroutine TokenTimerReset(int rechargeId, Action<TokenTimerResetResponse> successHandler = null, Action<ErrorMap> errorHandler = null, bool isBlocking = false)
        {
            // The token reset carries a fixed placeholder form from UGen.
            return Send(new TokenTimerResetRequest(rechargeId, UGen.dummyServerFormData), successHandler, errorHandler, isBlocking);
        }

        #endregion


        public static Coroutine ModifyFragments(int part, string method, int amount, int ugid, Action<ModifyFragmentsResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("part", part);
            form.AddField("method", method);
            form.AddField("amount", amount);

            if (ugid > 0) form.AddField("ugid", ugid);

            // Same request-object pattern as ModifyTokens, with part, method and amount fields and
            // an optional positive ugid.
            return Send(new ModifyFragmentsRequest(form), successHandler, errorHandler);
        }



        public static Coroutine GetSkus(Action<SkusResponse> successHandler, Action<ErrorMap> errorHandler = null)
        {
            // Platform-specific list: the request goes to "skus/googleplay" on the base chosen for
            // SkusResponse.
            return Send("skus/" + platform, successHandler, errorHandler);
        }

        public static Coroutine GetSku(int skuId, Action<SkuResponse> successHandler, Action<ErrorMap> errorHandler = null)
        {
            return Send($"sku/{skuId}", successHandler, errorHandler);
        }

        /// <summary>
        /// count defaults to 1, and the purchase is sent with isBlocking set.
        /// </summary>
        public static Coroutine PostSkuBuy(int skuId, int priceId, int count = 1, Action<SkuBuyResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("price_id", priceId);
            form.AddField("count", count);
            return Send($"player/{LoginManager.ugid}/sku/{skuId}/buy", form, successHandler, errorHandler, isBlocking: true);
        }

        /// <summary>
        /// Builds a JSON object mapping each sku id string to its PriceIdJson. The first entry per
        /// id wins, so ids [5, 7, 5] give keys "5" and "7" and the second 5 is skipped. groupId
        /// appears in both the path and the "group_id" field.
        /// </summary>
        public static Coroutine PostCompleteRoleplaySetBuy(string groupId, List<SkuData> skuDataList, Action<SkuMultiBuyResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            Dictionary<string, SkuData.SerializedPriceId> skuPriceIdDataDictionary = new Dictionary<string, SkuData.SerializedPriceId>();
            for (int i = 0; i < skuDataList.Count; i++)
            {
                SkuData skuData = skuDataList[i];
                if (!skuPriceIdDataDictionary.ContainsKey(skuData.Id.ToString()))
                {
                    skuPriceIdDataDictionary.Add(key: skuData.Id.ToString(), value: skuData.PriceIdJson);
                }
            }

            string skusJson = JsonConvert.SerializeObject(skuPriceIdDataDictionary);
            WWWForm form = new WWWForm();
            form.AddField("group_id", groupId);
            form.AddField("skus", skusJson);
            return Send($"player/{LoginManager.ugid}/wearables/group/{groupId}/complete", form, successHandler, errorHandler, isBlocking: true);
        }

        public static TRoutine GetPipsSku(int skuId, Action<SkuResponse> successHandler, Action<ErrorMap> errorHandler = null)
        {
            // Same "sku/{id}" request as GetSku, returned as a TRoutine instead of a Coroutine.
            return SendAsTRoutine($"sku/{skuId}", successHandler, errorHandler);
        }

        #region Marketplace

        public static Coroutine GetMarketplaceItems(Action<MarketplaceItemsResponse> successHandler, Action<ErrorMap> errorHandler = null)
        {
            // Item list for the platform, "items/googleplay".
            return Send("items/" + platform, successHandler, errorHandler);
        }

        public static Coroutine PostDlcBuy(IAPGoogleReceipt receipt, Action<DlcBuyResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // Maps the store product id to a DlcRecord through SkuData.KeyToDlc. packageName and
            // purchaseToken are copied from the Google receipt payload.
            DlcRecord dlc = SkuData.KeyToDlc[receipt.PayloadData.data.productId];

            // Fill in WWW form
            WWWForm form = new WWWForm();
            form.AddField("dlc", dlc.id);
            form.AddField("packageName", receipt.PayloadData.data.packageName);
            form.AddField("purchaseToken", receipt.PayloadData.data.purchaseToken);

            return Send($"player/{LoginManager.ugid}/dlc/{platform}/{dlc.id}/buy", form, successHandler, errorHandler, isBlocking: true);
        }

        public static Coroutine PostDlcBuy(IAPAppleReceipt receipt, Action<DlcBuyResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // Apple receipt variant: the same lookup and the same path, still built with platform.
            DlcRecord dlc = SkuData.KeyToDlc[receipt.PayloadData.data.productId];

            // Fill in WWW form
            Debug.Log("Server::PostDlcBuy, dlc id: " + dlc.id);
            Debug.Log("Server::PostDlcBuy, package name: " + receipt.PayloadData.data.packageName);

            WWWForm form = new WWWForm();
            form.AddField("dlc", dlc.id);
            // The package name comes from Application.identifier rather than the receipt, and the
            // whole receipt object, serialized with Json.NET, is sent as purchaseToken.
            form.AddField("packageName", Application.identifier);
            form.AddField("purchaseToken", JsonConvert.SerializeObject(receipt));

            return Send($"player/{LoginManager.ugid}/dlc/{platform}/{dlc.id}/buy", form, successHandler, errorHandler, isBlocking: true);
        }
        #endregion

        #region pip purchases

        public static TRoutine GetPlayersGadgets(Action<GadgetsResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // Current player's gadget list on the JSON path.
            return SendAsTRoutine<GadgetsResponse>($"player/{LoginManager.ugid}/gadgets", successHandler, errorHandler);
        }

        public static TRoutine PostPurchaseGadgetsWithPips(string gadgetId, Action<GadgetsPostResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // No form is passed, so this uses the null-form SendAsTRoutine<T>; the gadget id
            // travels only in the path.
            return SendAsTRoutine($"player/{LoginManager.ugid}/gadget/{gadgetId}/pips/buy", successHandler, errorHandler);
        }


        public static TRoutine PostPurchaseGizmoBlockWithPips(string blockId, Action<BlockPipPurchaseResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // Same shape as the gadget purchase, with the block id in the path.
            return SendAsTRoutine($"player/{LoginManager.ugid}/block/{blockId}/pips/buy", successHandler, errorHandler);
        }

        #endregion


         internal static TRoutine PostLoadouts(string endpoint, InventoryType type, string[] ids, Action<LoadoutResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // Derives the kind by removing every lowercase "s" and lowercasing: Gadgets gives
            // "gadget" and Gizmos gives "gizmo".
            string kind = type.ToString().Replace("s", "").ToLower();
            WWWForm form = new WWWForm();
            form.AddField("kind", kind);

            // Each id becomes a repeated "object" field, in array order; a null array sends only
            // "kind".
            if (ids != null)    ids.ForEach(item => { form.AddField("object", item); });

            return SendAsTRoutine(endpoint, form, successHandler, errorHandler);
        }

        #region Loadouts
         /// <summary>
         /// Recomputed on each access from LoginManager.player.ugid, so it follows the current
         /// player record.
         /// </summary>
         private static string loadoutEndpoint => $"player/{LoginManager.player.ugid}/loadout";

         public static TRoutine PostUpdateGadgetLoadout(int loadoutId, string[] ids, Action<LoadoutResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            return PostLoadouts(loadoutEndpoint + $"/{loadoutId}/update", InventoryType.Gadgets, ids, successHandler, errorHandler);
        }

        public static TRoutine PostUpdateGizmoLoadout(int loadoutId, int[] ids, Action<LoadoutResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // Gizmo ids are sent as text, so [12, 40] becomes "12" and "40".
            string[] stringIds = ids.Select(i => i.ToString()).ToArray();
            return PostLoadouts(loadoutEndpoint + $"/{loadoutId}/update", InventoryType.Gizmos, stringIds, successHandler, errorHandler);
        }
        #endregion

        #region Gizmos
        public static TRoutine DeleteGizmo(GizmoRecord gizmoRecord, Action<GizmoDeleteResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            string blocks = gizmoRecord.GetBlocksSerializedForDeleting();
            WWWForm form = new WWWForm();
            form.AddField("title", gizmoRecord.GizmoName);
            form.AddField("blocks", blocks);

            // The gizmo id is appended only when nonzero: id 42 gives "player/{ugid}/gizmo/42",
            // while id 0 gives "player/{ugid}/gizmo".
            return SendAsTRoutine("player/" + LoginManager.user.ugid + "/gizmo" + (gizmoRecord.id != 0 ? "/" + gizmoRecord.id : ""), form, successHandler, errorHandler);
        }
        #endregion

        #region Blocks

        public static TRoutine GetPlayerBlocks(Action<BlocksResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // Current user's blocks, with the path built from LoginManager.user.ugid.
            return SendAsTRoutine("player/" + LoginManager.user.ugid + "/blocks", successHandler, errorHandler);
        }
        #endregion

        #region Match
        public static Coroutine PostEndMatch(string matchId, int host, int arena, string kind, string summary, Action<MatchResponse.Data> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            // "end" is always "true"; host, arena, kind and summary describe the finished match
            // posted to "match/{matchId}/end".
            form.AddField("end", "true");
            form.AddField("host", host);
            form.AddField("arena", arena);
            form.AddField("kind", kind);
            form.AddField("summary", summary);

            return Send("match/" + matchId + "/end", form, successHandler, errorHandler);
        }
        #endregion

        #region Treasure Hunt
        public static TRoutine TryGetCurrentTreasureHunts(Action<CurrentTreasureHuntsResponse> successHandler, Action<ErrorMap> errorHandler = null)
        {
            return SendAsTRoutine<CurrentTreasureHuntsResponse>($"player/{LoginManager.ugid}/treasurehunt", successHandler, errorHandler);
        }

        public static void Refresh(CurrentTreasureHuntsResponse data)
        {
        }


        public static TRoutine TryGetPersonalTreasureHunts(int count, Action<CurrentTreasureHuntsResponse> successHandler, Action<ErrorMap> errorHandler = null)
        {
            // count is passed as a query string, e.g. "...personaltreasurehunt?count=3".
            return SendAsTRoutine<CurrentTreasureHuntsResponse>($"player/{LoginManager.ugid}/personaltreasurehunt?count={count}", successHandler, errorHandler);
        }

        public static TRoutine TryPostClaimTreasureHuntKey(string key, Action<ClaimTreasureHuntKeyResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("key", key);

            // The key reaches the server in the path, as ".../treasurehunt/{key}/claim".
            return SendAsTRoutine<ClaimTreasureHuntKeyResponse>($"player/{LoginManager.ugid}/treasurehunt/{key}/claim", successHandler, errorHandler);
        }

        public static TRoutine TryPostClaimPersonalTreasureHuntKey(string key, int keysAlreadyClaimed, Action<ClaimTreasureHuntKeyResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("key", key);
            form.AddField("total_complete", keysAlreadyClaimed);

            // Sends the form with key and total_complete, so the server receives how many keys
            // were already claimed.
            return SendAsTRoutine<ClaimTreasureHuntKeyResponse>($"player/{LoginManager.ugid}/personaltreasurehunt/{key}/claim", form, successHandler, errorHandler);
        }

        public static TRoutine TryPostCompletePersonalTreasureHuntKey(Action<CompletePersonalTreasureHuntKeyResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("key", "");

            return SendAsTRoutine<CompletePersonalTreasureHuntKeyResponse>($"player/{LoginManager.ugid}/personaltreasurehunt/complete", successHandler, errorHandler);
        }

        public static TRoutine TryPostResetPersonalTreasureHuntKey(int ugid, Action<CompletePersonalTreasureHuntKeyResponseAdmin> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("key", "");

            // Uses the ugid argument rather than LoginManager.ugid, so it can target another
            // player.
            return SendAsTRoutine<CompletePersonalTreasureHuntKeyResponseAdmin>($"player/{ugid}/personaltreasurehunt/reset", successHandler, errorHandler);
        }
        #endregion

        #region UGC Publishing



        public static Coroutine UploadMedia(byte[] mediaContents, Action<MediaUploadResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            // The media bytes go in a binary "file" field, and MediaUploadRequest determines the
            // address.
            form.AddBinaryData("file", mediaContents);
            return Send(new MediaUploadRequest(form), successHandler, errorHandler);
        }
        #endregion

        public static Coroutine PostVerifyUsername(string username, Action<VerifyUsernameResponse> successHandler, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("dname", username);
            // The candidate name is sent as "dname" through VerifyUsernameRequest.
            return Send(new VerifyUsernameRequest(form), successHandler, errorHandler);
        }

       public static Coroutine ReportUser(string ugid, string reason, string comments, Action<ReportUserReponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("ugid", ugid);
            form.AddField("reason", reason);
            form.AddField("comments", comments);

            // Sends the report as a blocking request through ReportUserRequest.
            return Send(new ReportUserRequest(form), successHandler, errorHandler, isBlocking: true);
        }

        // Asset bundles


        public static TRoutine GetAssetBundles(string[] tags, Action<AssetsBundleUrlResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            // The query always starts with "?", and each tag adds "&tag=": ["a","b"] gives
            // "bundles?&tag=a&tag=b", and no tags gives "bundles?".
            string tagsUrl = "?";
            if (tags.IsGreaterThanZero())
            {
                tags.ForEach(item => { tagsUrl += ("&tag=" + item); });
            }
            return SendAsTRoutine<AssetsBundleUrlResponse>("bundles" + tagsUrl, successHandler, errorHandler);
        }

        public static TRoutine UploadAssetBundle(string bundleName, string version, string[] tags, AssetsBundleUrlResponse.AssetBundleUrl.Meta meta, int priorityOrder, byte[] bundleContents, Action<AssetBundleUploadResponse> successHandler = null, Action<ErrorMap> errorHandler = null)
        {
            WWWForm form = new WWWForm();
            if (bundleContents != null) form.AddBinaryData("asset", bundleContents);
            form.AddField("version", version);
            // Fills the one-language title template by replacing "Name", so bundle "Props" sends
            // {"en":{"title":"Props"}}.
            string content = "{\"en\":{\"title\":\"Name\"}}".Replace("Name", bundleName);
            form.AddField("content", content);
            form.AddField("weight", priorityOrder);
            if (meta != null) form.AddField("meta", meta.ToJson());
            // Tags are added as repeated "tag" fields when tags.IsGreaterThanZero() holds, and the
            // form is posted to "bundle/{bundleName}".
            if (tags.IsGreaterThanZero()) tags.ForEach(item => form.AddField("tag", item));

            return SendAsTRoutine($"bundle/{bundleName}", form, successHandler, errorHandler);
        }
    }
}
