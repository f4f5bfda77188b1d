/*
 * A world-space nameplate above a player, an AI or an avatar proxy that shows a name, a health
 * meter, status labels, chat text and race placement. A source is attached with one of the
 * SetSource overloads, and Refresh then recomputes status, colors, name and visibility. Health
 * changes reach OnHealthChanged through the subscriptions made in SetSource and
 * RefreshForPlayerCharacter, and they drive the background shader fill and the low-health events.
 * While enabled, the plate recomputes its name, visibility or colors on UI refresh, team change
 * and friends-list events, and each LateUpdate turns it to match the camera's facing.
 */
using System.Collections.Generic;
using u;
using EvviNex;
using UnityEngine;
using Photon.Realtime;
using TMPro;
using UnityEngine.Events;
using UI.Systems.Social.Profile;
using UI.Systems.Social.Chat;
using DarkTonic.MasterAudio;
using UI.Systems.Social;
using MiniGame;

public class HealthbarBillboard : MonoBehaviour
{
  /// <summary>
  /// Ends of the range that OnHealthChanged interpolates across by the health fraction to get the
  /// background shader's "_t" value.
  /// </summary>
  const float FILL_START = 1.0625f;
  const float FILL_END = -1.0625f;

  /// <summary>
  /// Set by SetSource(PlayerOrAi); it stays null for a plate fed only by an AvatarProxy.
  /// </summary>
  PlayerOrAi _playerOrAi;
  /// <summary>
  /// Null when the source is an AI or any other non-PlayerCharacter, which UpdateName and SetSource
  /// use to tell players from AI.
  /// </summary>
  PlayerCharacter _playerCharacter
  {
    get => _playerOrAi as PlayerCharacter;
  }
  AvatarProxy _avatarProxy;

  /// <summary>
  /// Stays -1 until a SetSource call; UpdateColors uses it for the friend and party lookups, and
  /// UpdateName uses it for the admin prefix.
  /// </summary>
  int _ugid = -1;
  /// <summary>
  /// Written by UpdateVisibility and read by UpdateColors. Refresh calls UpdateColors first, so the
  /// titlebar uses the alpha from the previous visibility pass.
  /// </summary>
  float alpha = 1f;

  bool isDriving
  {
    get => _playerOrAi != null && _playerOrAi.isDriving;
  }
  bool isLocal
  {
    get => _playerOrAi != null && _playerOrAi == PlayerCharacter.localInstance;
  }
  /// <summary>
  /// Constant false, so UpdateVisibility hides the plate whenever it belongs to the local player.
  /// </summary>
  bool showLocal
  {
    get => false;
  }

  /// <summary>
  /// True, so the team check in UpdateVisibility never hides a teammate's plate.
  /// </summary>
  bool showOnTeam = true;

  [SerializeField, Space(16)]
  Transform _meterElement;
  /// <summary>
  /// Holds both the health fill ("_t") and the chat colors, so Awake must fill it before any health
  /// or color update runs.
  /// </summary>
  Material _backgroundMaterial;

  [SerializeField]
  TextMeshPro _meterLabel;
  /// <summary>
  /// Percent threshold compared against the health fraction times 100.
  /// </summary>
  [SerializeField, Range(0f, 100f)]
  float _meterLowPercent;
  /// <summary>
  /// Remembers the current side of the threshold so each low-state event fires only on a crossing,
  /// not on every health change.
  /// </summary>
  bool _isMeterLow;
  [SerializeField]
  UnityEvent _onMeterEnterLowState;
  [SerializeField]
  UnityEvent _onMeterExitLowState;

  [SerializeField, Space(16)]
  Transform _chatElement;
  [SerializeField]
  TextMeshPro _chatMessage;
  [SerializeField]
  UnityEvent onShowMessage;

  [SerializeField, Space(16)]
  Transform _statusElement;
  [SerializeField]
  TextMeshPro _commonsState;
  [SerializeField]
  TextMeshPro _mapName;

  [SerializeField, Space(16)]
  Transform _raceElement;
  [SerializeField]
  TextMeshPro _racePlace;
  [SerializeField]
  GameObject _raceArrow;
  [SerializeField]
  GameObject _raceFlag;

  /// <summary>
  /// Counts a plate with no player source, such as a proxy, as other-team.
  /// </summary>
  bool isOtherTeam
  {
    get
    {
      if (_playerOrAi == null)
      {
        return true;
      }

      return !_playerOrAi.IsOnLocalPlayersTeam();
    }
  }

  private void Awake()
  {
    // Renderer.material gives this renderer its own material instance, so fill and color changes
    // stay on this plate only.
    _backgroundMaterial = transform.FindChild("Contents/MeterElement/Background").GetComponent<MeshRenderer>().material;

    // Fixed offset of 2.25 units above the parent.
    transform.localPosition = new Vector3(0f, 2.25f, 0f);
  }

  private void OnEnable()
  {
    // SetActive(false) here ends the enable and runs OnDisable, so the subscriptions below are
    // still added but removed again right away.
    if (gameObject.activeSelf != RecordingTools.showHud)
    {
      gameObject.SetActive(RecordingTools.showHud);
    }

    // Removing before adding keeps exactly one subscription per handler across repeated enables.
    UIManager.onRefresh -= OnUIManagerRefresh;
    UIManager.onRefresh += OnUIManagerRefresh;

    Team.teamChanged -= OnTeamChanged;
    Team.teamChanged += OnTeamChanged;

    SocialServer.onFriendsListsUpdated -= OnFriendsListChanged;
    SocialServer.onFriendsListsUpdated += OnFriendsListChanged;
  }

  private void OnDisable()
  {
    Team.teamChanged -= OnTeamChanged;
    SocialServer.onFriendsListsUpdated -= OnFriendsListChanged;
    UIManager.onRefresh -= OnUIManagerRefresh;
  }

  void LateUpdate()
  {
    Billboard();
  }

  void OnUIManagerRefresh()
  {
    UpdateName();
    UpdateVisibility();
  }

  /// <summary>
  /// Example: hp 30 and maxHp 120 give progress 0.25, or 25 percent; with a 30 percent threshold
  /// the meter enters the low state. A maxHp of zero makes the float division return Infinity or
  /// NaN.
  /// </summary>
  void OnHealthChanged()
  {
    if (_playerOrAi == null)
    {
      return;
    }

    float hp = _playerOrAi.hp;
    float maxHp = _playerOrAi.maxHp;
    // When a gizmo exists, its hp and maxHp replace the player's values.
    Gizmo gizmo = _playerOrAi.GetGizmo();

    if (gizmo != null)
    {
      hp = gizmo.hp;
      maxHp = gizmo.maxHp;
    }

    float progress = hp / maxHp;

    if (progress * 100f < _meterLowPercent)
    {
      if (!_isMeterLow)
      {
        _isMeterLow = true;
        _onMeterEnterLowState.Invoke();
      }
    }
    else
    {
      if (_isMeterLow)
      {
        _isMeterLow = false;
        _onMeterExitLowState.Invoke();
      }
    }

    _backgroundMaterial.SetFloat("_t", FloatN.Lerp(progress, FILL_START, FILL_END));
  }

  void OnTeamChanged()
  {
    UpdateColors();
  }

  /// <summary>
  /// The default parameters let this method match the friends-list event; the lists are ignored,
  /// and all colors are recomputed.
  /// </summary>
  void OnFriendsListChanged(List<ProfileData> friends = null, List<ProfileData> friendRequests = null, List<ProfileData> outgoingRequests = null)
  {
    UpdateColors();
  }

  /// <summary>
  /// A proxy decides by its object name alone. Otherwise, the null-conditional chain turns a
  /// missing character or Photon player into false.
  /// </summary>
  bool IsAdmin
  {
    get
    {
      if (_avatarProxy != null)
      {
        return _avatarProxy.name.StartsWith("ugw_");
      }

      if ((_playerCharacter?.GetPhotonPlayer()?.IsAdmin()).GetValueOrDefault())
      {
        return true;
      }

      return false;
    }
  }
  /// <summary>
  /// The first match wins, in this order: enemy NPC in a PvP outpost, team colors in a match or an
  /// outpost, admin, friend, party member, stranger.
  /// </summary>
  void UpdateColors()
  {
    ChatColor chatColor;

    if (GameStateManager.IsPvPOutpost && _playerOrAi != null && _playerCharacter == null)
    {
        chatColor = ColorManager.GetChatColor("npc_enemy");
    }
    else
    if (GameStateManager.isInActiveMatch || GameStateManager.IsPvPOutpost)
    {
      // Team 0 is used when there is no player source.
      TeamColor tc = Team.GetTeamColor(_playerOrAi != null ? _playerOrAi.team : (byte)0);

      chatColor = new ChatColor
      {
        text = Color.white,
        background = tc.dark,
        titlebarFill = tc.dark * 0.5f,
        titlebar = tc.light,
        outline = tc.primary,
        miniChatUsername = tc.primary,
        miniChatMessage = tc.primary
      };
    }
    else if (IsAdmin)
    {
      chatColor = ColorManager.GetChatColor("admin");
    }
    else if (SocialServer.IsFriend(_ugid))
    {
      chatColor = ColorManager.GetChatColor("friend");
    }
    else if (PartyManager.instance.HasActiveMember(_ugid))
    {
      chatColor = ColorManager.GetChatColor("group");
    }
    else
    {
      chatColor = ColorManager.GetChatColor("stranger");
    }

    // Only the titlebar color carries the plate's alpha; the fill color is set opaque as given.
    _backgroundMaterial.color = chatColor.titlebar.SetAlpha(alpha);
    _backgroundMaterial.SetColor("_Color2", chatColor.titlebarFill);
    _meterLabel.color = chatColor.text;
  }

  /// <summary>
  /// A player source overrides the proxy name. Outside passive space, a sprite tag comes first,
  /// index 0 when driving and 1 on foot. Example with the admin option on: "[42] &lt;sprite=1
  /// tint=1&gt;Name".
  /// </summary>
  void UpdateName()
  {
    string playerName = string.Empty;

    if (_avatarProxy != null)
    {
      playerName = _avatarProxy.info.name;
    }

    if (_playerOrAi != null)
    {
      int driveSpriteIndex = _playerOrAi.isDriving ? 0 : 1;
      playerName = GameStateManager.IsPassiveSpace ? _playerOrAi.GetName() : $"<sprite={driveSpriteIndex} tint=1>{_playerOrAi.GetName()}";
    }

    if (LoginManager.isAdmin && RecordingTools.showUgidOnNameplate)
    {
      if (_playerOrAi is PlayerCharacter)
      {
        playerName = $"[{_ugid}] {playerName}";
      }
    }

    _meterLabel.SetText(playerName);
  }

  public void ShowMessage(string text)
  {
    // The event is invoked before the text is assigned.
    onShowMessage.Invoke();
    _chatMessage.text = text;
  }

  /// <summary>
  /// The object gets a name such as "HealthbarBillboard-pc-Name" or "HealthbarBillboard-ai-Name".
  /// </summary>
  public void SetSource(PlayerOrAi source)
  {
    _playerOrAi = source;
    _playerOrAi.SubscribeOnHPChanged(OnHealthChanged);

    _ugid = _playerOrAi.GetUGID();

    gameObject.name = GetType().Name + (_playerCharacter == null ? "-ai-" : "-pc-") + source.GetName();
  }

  public void SetSource(AvatarProxy source)
  {
    _avatarProxy = source;

    _ugid = _avatarProxy.ugid;

    gameObject.name = GetType().Name + "-proxy-" + source.name;
  }

  /// <summary>
  /// A proxy source takes precedence over a player source. With neither, the method logs and stops
  /// before the color, name and visibility updates.
  /// </summary>
  public void Refresh()
  {
    if (_avatarProxy == null)
    {
      if (_playerOrAi == null)
      {
        Debug.LogError("Healthbar has no source");
        return;
      }

      RefreshForPlayerCharacter();
    }
    else
    {
      RefreshForProxy();
    }

    UpdateColors();
    UpdateName();
    UpdateVisibility();
  }

  /// <summary>
  /// Chooses the first matching status in order: AFK, quick-play queue, gallery open, capsule menu
  /// open, or a blank status that hides the element. It then calls OnHealthChanged so the meter
  /// matches the gizmo or player right away.
  /// </summary>
  void RefreshForPlayerCharacter()
  {
    if (_playerOrAi.GetGizmo() != null)
    {
      _playerOrAi.GetGizmo().SubscribeOnHPChanged(OnHealthChanged);
    }

    if (_playerCharacter?.isInPhotonLimbo == true)
    {
      SetStatusLabels("AFK");
    }
    else if (_playerCharacter?.isInQuickPlayQueue == true)
    {
      SetStatusLabels("QUICK PLAY", "In queue");
    }
    else if (SingleWindow<GalleryMenuController>.instance != null && SingleWindow<GalleryMenuController>.instance.IsOpen)
    {
      SetStatusLabels("GALLERY");
    }
    else if (SingleWindow<VendingMachineMenu>.instance != null && SingleWindow<VendingMachineMenu>.instance.IsOpen)
    {
      SetStatusLabels("CAPSULES");
    }
    else
    {
      SetStatusLabels("");
    }

    OnHealthChanged();
  }

  /// <summary>
  /// A proxy has no health subscription, so only its status label comes from its start mode.
  /// </summary>
  void RefreshForProxy()
  {
    var info = _avatarProxy.info;
    var name = info.name;

    var startMode = _avatarProxy.startMode;

    SetStatusLabels(u.StartModeHelper.Name(startMode));
  }

  /// <summary>
  /// Every condition is ANDed in, so any one false hides the plate.
  /// </summary>
  void UpdateVisibility()
  {
    bool show = true;

    // && binds tighter than ||, so this reads as (player present and visible) or proxy present.
    show &= _playerOrAi != null && !_playerOrAi.isInvisible || _avatarProxy != null;
    show &= GameStateManager.isStateDestruction;
    show &= !ScoreManager.isKeepAway;
    show &= isOtherTeam || showOnTeam;
    show &= !OutpostRace.SessionIsActive && !ChallengeRace.SessionIsActive;
    show &= SettingsManager.toggle3DMessages;
    show &= !SelfieCameraController.selfieModeActive;
    show &= RecordingTools.showPlayerNames;

    // With showLocal false, the local player's own plate is hidden here.
    show &= !isLocal || (showLocal && RecordingTools.showLocalName);

    gameObject.SetActive(show);

    // Doubles the meter for AI agents in PvP outposts; no branch here scales it back.
    if (_playerOrAi is AI.AgentController && GameStateManager.IsPvPOutpost)
    {
      _meterElement.transform.localScale = Vector3.one * 2f;
    }

    // 0.5 for a shown local player on foot; every other case gives 1.
    if (show && isLocal && !isDriving)
    {
      alpha = 0.5f;
    }
    else if (!GameStateManager.IsPassiveSpace)
    {
      alpha = 1f;
    }
    else
    {
      alpha = 1f;
    }
  }

  /// <summary>
  /// Each label's object is hidden when its text is null or whitespace, so passing "" clears a
  /// label.
  /// </summary>
  void SetStatusLabels(string commonsText, string levelText = "")
  {
    _statusElement.gameObject.SetActive(!string.IsNullOrWhiteSpace(commonsText));
    _commonsState.SetText(commonsText);

    _mapName.gameObject.SetActive(!string.IsNullOrWhiteSpace(levelText));
    _mapName.SetText(levelText);
  }

  /// <summary>
  /// The bobbing arrow is not set here; Billboard only animates it while it is active.
  /// </summary>
  internal void SetRaceLabels(bool showPlace, string place, bool finished = false)
  {
    _raceElement.SetActive(showPlace);

    _raceFlag.SetActive(finished);

    _racePlace.text = place;
  }

  void Billboard()
  {
    // Copies the camera's forward direction instead of pointing at the camera, so every plate lies
    // parallel to the view plane.
    var forward = CameraManager.camera.transform.forward;

    transform.rotation = Quaternion.LookRotation(forward);

    if (_raceArrow.activeInHierarchy)
    {
      // The arrow bobs between heights 6 and 7 at 8 radians per second, a period of about 0.79
      // seconds.
      _raceArrow.transform.localPosition = new Vector3(0f, 6.5f + Unity.Mathematics.math.sin(UnityEngine.Time.time * 8f) * 0.5f, 0f);
    }
  }
}
