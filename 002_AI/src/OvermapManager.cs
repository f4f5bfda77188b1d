/*
 * Runs the overmap screen: it shows and hides the map, moves the shared main camera between an
 * orthographic overmap rig and a perspective scene placement, and sends the player on to outposts,
 * home bases or play modes. Show and Hide are guarded by the view's active state, so a repeated
 * call does nothing. They delegate to OnShowOvermap and OnHideOvermap, which also switch
 * environment objects, scene light, screenspace UI and analytics. The startup coroutine waits for
 * login, the gallery, the build index, the NUX manager and the event banner, then either zooms
 * into the map or sends the player to commons. Update drives camera input and node lines only
 * while updateEnabled is set and the view is visible, and it reacts when windows open or close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

using EvviNex;
using EvviNex.TRoutines;


/// <summary>
/// Singleton to handle the overmap.
/// </summary>
public class OvermapManager : PersistantSingletonMonobehaviour<OvermapManager> { 


	// prop's

	[SerializeField] private Canvas screenspaceCanvas = null;
	private OnSceneLoaded onSceneLoaded = null;

	[SerializeField] private CanvasGroup parentCanvasGroup = null;
	[SerializeField] private GameObject editorOnlyGameObject = null;
	[SerializeField] private GameObject parentGameObject = null;
	[SerializeField] private UILightObject overmapLightObject = null;

	/// <summary>
	/// The startup zoom waits waitBeforeZoomTime (0.3 s), then tweens orthographic size from
	/// startCameraSize (18) to endCameraSize (5.2) over zoomTime (0.5 s). endCameraSize is also the
	/// size used by a normal Show, and the startup routine may raise it by 2 for the rest of the
	/// session.
	/// </summary>
	[SerializeField] private EvviNex.TRoutines.Curve zoomEasing = EvviNex.TRoutines.Curve.OutBack;
	[SerializeField] private float waitBeforeZoomTime = 0.3f;
	[SerializeField] private float zoomTime = 0.5f;
	[SerializeField] private float startCameraSize = 18.0f;
	[SerializeField] private float endCameraSize = 5.2f;

	private OvermapView overmapView;
	private OvermapCamera overmapCamera;
	private OvermapScreenspaceController overmapScreenspaceController;
	/// <summary>
	/// Written only by Open and Close. It is separate from visibility, which IsOverMapVisible reads
	/// from the view's active state.
	/// </summary>
	private bool IsOpen = false;
	/// <summary>
	/// inputEnabled gates camera input inside Update, while updateEnabled gates all per-frame
	/// overmap work. The startup paths set both to true only once the map or commons is ready.
	/// </summary>
	private bool inputEnabled;
	private bool updateEnabled = false;
	/// <summary>
	/// Current and previous frame's window state, so CheckIsMenuOpen reacts only on the frame a
	/// window opens or closes.
	/// </summary>
	private bool isWindowOpen = false;
	private bool wasWindowOpen = false;
	/// <summary>
	/// Handle kept so that ShowOnStartup restarts the routine instead of running a second copy.
	/// </summary>
	private TRoutine showOnStartupTRoutine = TRoutine.Null;
	[SerializeField] private bool showOvermapOnStartup = true;

	/// <summary>
	/// False if the player has started the game, 
	/// True if the player has not started the game.
	/// </summary>
	public static bool IsStartup = true;
	/// <summary>
	/// Action run by ShowOvermapInCommonsOnStartup. ShowOnStartup resets it to Show(false), so
	/// SetStartupEvent must be called after ShowOnStartup for a custom action to survive.
	/// </summary>
	private System.Action defaultStartupEvent;


	public Canvas ScreenspaceCanvas { get { return screenspaceCanvas; } }
	public OnSceneLoaded OnSceneLoaded { get { return this.GetComponentIfNull(ref onSceneLoaded); } }
	public UILightObject OvermapLightObject { get { return overmapLightObject; } }

	public float EditorCameraSize { get { return endCameraSize; } }
	public OvermapView OvermapView { get { return this.GetComponentInChildrenIfNull(ref overmapView); } }
	public OvermapCamera OvermapCamera { get { return this.GetComponentInChildrenIfNull(ref overmapCamera); } }
	public OvermapScreenspaceController OvermapScreenspaceController { get { return this.GetComponentInChildrenIfNull(ref overmapScreenspaceController); } }

    /// <summary>
    /// Whether or not the hacked "legacy" screenspace ui should be used.
    /// </summary>
    public static bool IsScreenSpaceEnabled {
        get {
            // Returns false when no screenspace controller is found among the children.
            if (PersistantSingletonMonobehaviour<OvermapManager>.instance.OvermapScreenspaceController == null) {
                return false;
            }

            return PersistantSingletonMonobehaviour<OvermapManager>.instance.OvermapScreenspaceController.IsScreenSpaceEnabled;
        }
    }

	/// <summary>
	/// Returns an enabled state of the Overmap.
	/// </summary>
	/// <returns>True if Overmap is Visible. Otherwise False.</returns>
	public static bool IsOverMapVisible {
		get {
			if (PersistantSingletonMonobehaviour<OvermapManager>.instance == null) {
				return false;
			} else {
				// Visibility is the view object's own active flag, not parentGameObject, which
				// EnableOvermap toggles alongside it.
				return PersistantSingletonMonobehaviour<OvermapManager>.instance.OvermapView.gameObject.activeSelf;
			}
		}
	}
	public bool IsSetup{ get { return OvermapView.IsInstantiated; } }




	protected override void Awake()
	{
		base.Awake();
		// only in the editor
		if (editorOnlyGameObject != null)
		{
			Destroy(editorOnlyGameObject);
		}
	}

	protected void Update()
	{
		// All overmap work is skipped while the splash screen is showing.
		if (SingleMonoBehaviour<SplashScreen>.instance != null && SingleMonoBehaviour<SplashScreen>.instance.IsVisible) return;

		if (updateEnabled && IsOverMapVisible)
		{
			if (inputEnabled)
			{
				OvermapCamera?.ProcessCameraUpdate();
			}

			// Window tracking runs only while the map is visible, so wasWindowOpen can be stale
			// when the map is shown again.
			CheckIsMenuOpen();

			OvermapView.UpdateOvermapNodeLines();
		}
	}

    private void CheckIsMenuOpen() {
        isWindowOpen = WindowManager.hasAnyOpenWindow;

        // A window just closed over the visible map, so the screenspace view and hamburger button
        // come back. Show(false) returns at once here, because its guard sees the view already
        // visible.
        if (!isWindowOpen && wasWindowOpen && IsOverMapVisible) {
            Show(false);
            EnableScreenSpaceView(true);
            OvermapScreenspaceController?.EnableHamburgerMenuButton(true);

        } else if (isWindowOpen && !wasWindowOpen && IsOverMapVisible) {
            EnableScreenSpaceView(false);
            OvermapScreenspaceController?.EnableHamburgerMenuButton(false);
        }

        wasWindowOpen = isWindowOpen;
    }

	public void Open()
	{
		IsOpen = true;
	}

	public void Close()
	{
		IsOpen = false;
	}

	public void ShowOnStartup()
	{
		// The fallback action is set before the routine starts, so the commons startup path always
		// has something to run.
		defaultStartupEvent = () => Show(false);
		showOnStartupTRoutine = showOnStartupTRoutine.Restart(this, ShowOnStartupRoutine());
	}

	public void SetStartupEvent(System.Action _event) 
	{
		defaultStartupEvent = _event;
	}

	IEnumerator ShowOnStartupRoutine()
	{
		if (PersistantSingletonMonobehaviour<QuickMenuHelper>.instance == null)
		{
            Canvas hackCanvas = HUDBehaviour<Wallet>.instance.GetComponent<Canvas>();
            hackCanvas?.SetEnabled(false);
			hackCanvas?.SetEnabled(true);
		}

		// Everything below needs a logged-in player, so the routine polls once per frame until one
		// exists.
		while (LoginManager.player == null)
		{
			yield return null;
		}

		EnableScreenSpaceView(false);

		// Stops Update from touching the camera or node lines while startup is still arranging the
		// scene.
		updateEnabled = false;
		// If the gallery prefabs already exist (a second startup), IsStartup becomes false and the
		// narrow-screen zoom tweak is skipped.
		IsStartup = !(IsSetup); // do not set startup to true if we've already setup Gallery prefabs 
		// Example: a 4:3 screen has an aspect of about 1.33, which is at most 1.67, so
		// endCameraSize goes from 5.2 to 7.2. Because the field is changed in place, every later
		// Show uses the larger size too.
		if (MiscEx.GetScreenAspectRatio() <= 1.67f && IsStartup)
		{
			endCameraSize = endCameraSize + 2.0f;
		}

		SingleMonoBehaviour<EnvironmentObjectsManager>.instance?.gameObject.SetActive(false);

		// instantiate all the nodes
		OvermapView.InstantiateAllOvermapNodePrefabs();

		// wait util the gallery has instantiated all the prefabs
		while (SingleWindow<GalleryMenuController>.instance.IsStartup) yield return null;
		while (SingleWindow<BuildIndexController>.instance.IsStartup) yield return null;
		while (PersistantSingletonMonobehaviour<NUXManager>.instance == null) yield return null;

		// The banner may decline to open. The splash fades out only if the banner did open, so
		// that it can be seen.
		SingleWindow<EventBanner>.instance.Show();
		if (SingleWindow<EventBanner>.instance.IsOpen)
		{
			SingleMonoBehaviour<SplashScreen>.instance.FadeOut();
		}

		while (SingleWindow<EventBanner>.instance.IsOpen)
		{
			yield return null;
		}

		// When the banner triggered its own event, startup stops here: input and screenspace are
		// enabled, but updateEnabled stays false and neither the map nor commons is entered.
		if (SingleWindow<EventBanner>.instance.BannerEventTriggered){
			OnExitStartupEarly();
			yield break;
		}

		SingleMonoBehaviour<SplashScreen>.instance.FadeIn();
		// Two frames pass after the fade-in starts, so no input lands during the switch.
		yield return TRoutine.WaitFrames(2); // just so that there is no input

		inputEnabled = false;
		const bool haveShownWarning = false;

		// haveShownWarning is a false constant, so the block below always leaves
		// showOvermapOnStartup false and IsStartup true, and control reaches GoToCommonsOnStarup.
		showOvermapOnStartup = (!IsStartup || haveShownWarning);

		if(!haveShownWarning){
			showOvermapOnStartup = false;
			IsStartup = true;
		}
		// The build, selfie, home base, visitor, friend and quick play nodes are hidden before
		// either branch runs.
		DoHackyBattleModeInitializationYouKnowWhatIMean();

		if (showOvermapOnStartup) {
			yield return OpenOnStartup(IsStartup);
		}
		else {
			GoToCommonsOnStarup();
		}
	}

	void DoHackyBattleModeInitializationYouKnowWhatIMean()
	{
		OvermapView.BuildNode?.gameObject.SetActive(false);
		OvermapView.SelfieNode?.gameObject.SetActive(false);
		OvermapView.HomeBaseNode?.gameObject.SetActive(false);
		OvermapView.HomeBaseVisitorNode?.gameObject.SetActive(false);
		OvermapView.HomeBaseFriendNode?.gameObject.SetActive(false);
		OvermapView.QuickPlayNode?.gameObject.SetActive(false);
	}

	void OnExitStartupEarly()
	{
		inputEnabled = true;
		EnableScreenSpaceView(true);
	}


	/// <summary>
	/// The overmap is enabled first so that HideAndClose finds the view visible and really runs
	/// OnHideOvermap. That puts the camera back in perspective and re-enables the environment
	/// before the commons lobby is requested.
	/// </summary>
	public void GoToCommonsOnStarup()
	{
		EnableOvermap(true);
		EnableScreenSpaceView(true);
		OvermapScreenspaceController?.EnableHamburgerMenuButton(true);

		HideAndClose();
		EnableOvermap(false);

		inputEnabled = true;
		updateEnabled = true;
		GoToCommonsOutpost();
	}

	/// <summary>
	/// On the first call after startup, the commons node is selected and IsStartup is cleared. The
	/// map, or the custom startup action, follows only if the NUX allows leaving the toybox. Every
	/// later call only tries to show the login calendar.
	/// </summary>
	public void ShowOvermapInCommonsOnStartup()
	{
		if (IsStartup)
		{
			SetCurrentOutpostToCurrentOvermapNodeSelected();
			IsStartup = false;

			if (AllowedToLeaveToyboxOutpost()) {

				if (defaultStartupEvent == null)
				{
					Show(false);
				}
				else
				{
					defaultStartupEvent();
				}
			}
		}
		else
		{
			SingleWindow<LoginCalendar>.instance.TryShow();
		}
	}


	/// <summary>
	/// Same steps as OnShowOvermap, except the camera starts at startCameraSize and is tweened in.
	/// On a real startup the home base node is selected first. Screenspace UI and input are enabled
	/// only after the zoom finishes.
	/// </summary>
	IEnumerator OpenOnStartup(bool isStartup)
	{
		Open();

		EnableUIGameObjects(false);
		OvermapCamera?.ResetPosition();
		SetupCamera(true, startCameraSize);
		EnableMainSceneGameObjects(false);

		if (isStartup && OvermapView.HomeBaseNode != null)
		{
			OvermapCamera.SetCurrentOvermapNodeSelected(OvermapView.HomeBaseNode);
			SetOvermapCameraToXYPosition(OvermapView.HomeBaseNode.transform.position);
		}

		EnableOvermap(true);
		SingleMonoBehaviour<SplashScreen>.instance.FadeOut();

		yield return TweenZoomIntoOvermap();

		EnableScreenSpaceView(true);
		OvermapScreenspaceController?.EnableHamburgerMenuButton(true);

		inputEnabled = true;
		updateEnabled = true;

		BellaRenAnalytics.SendCohortEvent("EntryInMap", true);
		if(LoginManager.IsD0){
			BellaRenAnalytics.SendCohortEvent("D0EntryInMap", true);
		}
		UIManager.Refresh();
	}

	public void SetCurrentOutpostToCurrentOvermapNodeSelected()
	{
		if (OvermapCamera != null)
		{
			// Wraps the commons instance into the lobby range. For example, instance 7 with 5
			// lobbies gives 2, which is passed on as node value 3, because commons node values are
			// one-based (GoToCommons adds 1 as well).
			var val = NetworkManager.commonsInstance % UGen.lobbyCount;
			OvermapView.GetOvermapOutpostNodeByValue(val);

			UpdateLastNodeSelected(OvermapNodeType.Commons, val + 1);
		}
	}

	IEnumerator TweenZoomIntoOvermap()
	{
		yield return TRoutine.WaitSeconds(waitBeforeZoomTime);

		// Each tween step writes an interpolated size from startCameraSize to endCameraSize
		// straight into the main camera's orthographic size, shaped by zoomEasing.
		var tween = Tween.Value(startCameraSize, endCameraSize, (float f) => CameraManager.camera.orthographicSize = f, Mathf.Lerp, zoomTime);
		tween.Ease(zoomEasing);
		yield return TRoutine.Start(this, tween, true);
	}

	public void SetOvermapCameraToCurrentOvermapNodeSelected()
	{
		// Does nothing when no node is selected or the overmap camera is missing.
		var node = GetCurrentOvermapNodeSelected();
		if (node != null)
		{
			SetOvermapCameraToXYPosition(node.transform.position);
		}
	}

	public void SetOvermapCameraToXYPosition(Vector2 newPosition)
	{
	}

	public void SetOvermapCameraToHomeBasePosition()
	{
		if (OvermapView.HomeBaseNode != null)
		{
			OvermapCamera.SetCurrentOvermapNodeSelected(OvermapView.HomeBaseNode);
			SetOvermapCameraToXYPosition(OvermapView.HomeBaseNode.transform.position);
		}
	}

	/// <summary>
	/// True only in the toybox outpost while the NUX targets commons unlocking or association. Show
	/// uses it to light the commons beacon.
	/// </summary>
	bool isCommonsNUX { get { 
		return GameStateManager.IsToyboxOutpost &&
			   (PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.CommonsUnlocked ||
			    PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.CommonsAssociation); } }

	public void Show(bool isOpen = false)
	{
		if (IsOverMapVisible)
			return;

		// The beacon is enabled before OnShowOvermap runs. Hiding later clears all beacons through
		// HideOvermapEffects.
		if (isCommonsNUX) SingleMonoBehaviour<OvermapView>.instance.CommonsNode.EnableOvermapBeaconObject(true);

		OnShowOvermap();
		updateEnabled = true;
	}

	public void Hide()
	{
		if (!IsOverMapVisible)
			return;

		OnHideOvermap();
		updateEnabled = false;
	}

	public void HideAndClose()
	{
		Hide();
		Close();
	}

	private void EnableOvermap(bool enabled)
	{
		OvermapView?.EnableView(enabled);
		// parentGameObject is not null-checked, unlike OvermapView, so it must be assigned in the
		// inspector.
		parentGameObject.gameObject.SetActive(enabled);
	}

	private void HideOvermapEffects()
	{
		OvermapView?.HideAllPopupMessages();
		OvermapView?.HideAllBeacons();
	}

	public void EnableParentCanvasGroup(bool enabled)
	{
		CanvasHider.SetAlpha(parentCanvasGroup, enabled);
	}

	public void EnableScreenSpaceView(bool enabled)
	{
		OvermapScreenspaceController?.EnableScreenSpaceView(enabled);
	}

	private void EnableUIGameObjects(bool enabled)
	{
	}

	private void EnableMainSceneGameObjects(bool enabled)
	{
		SingleMonoBehaviour<EnvironmentObjectsManager>.instance?.gameObject?.SetActive(enabled);
	}

	/// <summary>
	/// When shown, the camera is parented under the overmap camera rig, local transform reset, and
	/// made orthographic at customSize. When hidden, it is unparented, placed 16 units up and
	/// switched to perspective, keeping the last orthographic size. The oblique frustum is
	/// refreshed in both cases.
	/// </summary>
	private void SetupCamera(bool isShown, float customSize = 5.2f)
	{
		if (isShown)
		{
			CameraManager.camera.transform.SetParent(OvermapCamera.transform);
			CameraManager.camera.transform.ResetLocal();
			CameraManager.camera.orthographic = true;
			CameraManager.camera.orthographicSize = customSize;
		}
		else
		{
			CameraManager.camera.transform.SetParent(null);
			CameraManager.camera.transform.position = Vector3.up * 16.0f;
			CameraManager.camera.orthographic = false;
		}

		CameraManager.UpdateObliqueFrustrum();
	}

    private void EnableCurrentOvermapNodeSelected(bool enabled)
	{
		EnableOvermapNodeSelected(OvermapCamera?.CurrentOvermapNodeSelected, enabled);
	}

    /// <summary>
    /// Null-safe: with no node, or no selector, nothing happens.
    /// </summary>
    public static void EnableOvermapNodeSelected(OvermapNode node, bool enabled)
    {
        node?.OvermapNodeSelector?.EnableCanvasGroup(enabled);
        node?.EnableOvermapSelectionText(enabled);
    }

	public void SetCurrentOvermapNodeSelected(OvermapNode node)
	{
		OvermapCamera?.SetCurrentOvermapNodeSelected(node);
	}

	public OvermapNode GetCurrentOvermapNodeSelected()
	{
		return OvermapCamera?.CurrentOvermapNodeSelected;
	}

	private void ClearLastNodeSelected()
	{
		SetCurrentOvermapNodeSelected(null);
		EnableCurrentOvermapNodeSelected(false);
	}

	/// <summary>
	/// In the player's own personal daldatec the home base node becomes selected. In someone
	/// else's, the visitor node is shown. Everywhere else the visitor node is hidden.
	/// </summary>
	public void UpdateHomeBaseNodes()
	{
		bool isVisitorNode = false;

		if (NetworkManager.isPersonalDaldatec)
		{
			if (NetworkManager.ownsLevel)
			{
				UpdateLastNodeSelected(OvermapNodeType.HomeBase);
			}
			else
			{
				isVisitorNode = true;
			}
		}
		
		SingleMonoBehaviour<OvermapView>.instance?.EnableHomeBaseVisitorNode(isVisitorNode);
	}

	public void UpdateLastNodeSelected(OvermapNodeType nodeType, int nodeValue = 0)
	{
		switch (nodeType)
		{
			// If no node matches the value, the previous selection stays, but its highlight is
			// still turned on.
			case OvermapNodeType.Commons:
				OvermapNode node = OvermapView?.GetOvermapOutpostNodeByValue(nodeValue);

                if (node != null) {
					SetCurrentOvermapNodeSelected(node);
				}

				EnableCurrentOvermapNodeSelected(true);
				break;
				
			case OvermapNodeType.HomeBase:
				OvermapHomeBaseType type = OvermapHomeBaseType.None;
				// Values of 0 or 1 select the player's home base, and larger values the visitor
				// home base. The default argument of 0 therefore means the own home base, as
				// UpdateHomeBaseNodes relies on.
				type = (nodeValue <= 1) ? OvermapHomeBaseType.HomeBase : OvermapHomeBaseType.VisitorHomeBase;

				OvermapNode homebaseNode = OvermapView?.GetOvermapHomeBaseNodeByValue(type);
				if (homebaseNode != null)
				{
					SetCurrentOvermapNodeSelected(homebaseNode);
				}

				EnableCurrentOvermapNodeSelected(true);
				break;
				
			case OvermapNodeType.GameMode:
				// Unlike the other cases, the result is assigned even when null, which clears the
				// selection.
				SetCurrentOvermapNodeSelected(OvermapView?.GetOvermapGameModesNodeByValue(nodeValue));
				EnableCurrentOvermapNodeSelected(true);
				break;
				
			default:
				// Any other node type clears both the selection and its highlight.
				ClearLastNodeSelected();
				break;
		}
	}

	private void UpdateOvermapLight(bool showOvermap)
	{
		if (overmapLightObject == null)
		{
			return;
		}

		// Showing always updates the scene light, but hiding resets it only when HasResetLightData
		// is set. ClearOvermapResetLightData turns that reset off.
		if (showOvermap)
		{
			overmapLightObject?.UpdateSceneLight();
		}
		else if (overmapLightObject != null && overmapLightObject.HasResetLightData)
		{
			overmapLightObject?.ResetSceneLight();
		}
	}

	public void ClearOvermapResetLightData()
	{
		if (overmapLightObject != null)
		{
			overmapLightObject.HasResetLightData = false;
		}
	}

	/// <summary>
	/// Order matters: the camera is reset, reparented at endCameraSize and centred on the selected
	/// node before the environment is hidden and the view enabled. The UI refresh then sees the map
	/// as visible.
	/// </summary>
	private void OnShowOvermap()
	{
		Open();

		EnableUIGameObjects(false);
		UpdateOvermapLight(true);
		OvermapCamera?.ResetPosition();
		SetupCamera(true, endCameraSize);
		SetOvermapCameraToCurrentOvermapNodeSelected();
		EnableMainSceneGameObjects(false);

		EnableOvermap(true);
		UIManager.Refresh();

		BellaRenAnalytics.SendCohortEvent("EntryInMap", true);
		if(LoginManager.IsD0){
			BellaRenAnalytics.SendCohortEvent("D0EntryInMap", true);
		}
		
		if(NetworkManager.currentOutpostType == OvermapOutpostType.Commons){
			UGen.GALogCohortEvent("MiscEnterCommons", true);
		}

		ScreenspaceCanvas?.SetEnabled(true);

		ProgressionFeatureManager.DefineOvermapLockStatus();
	}

	private void OnHideOvermap()
	{
		UpdateOvermapLight(false);
		SetupCamera(false);

		EnableUIGameObjects(true);
		EnableMainSceneGameObjects(true);

		EnableOvermap(false);
		HideOvermapEffects();
		UIManager.Refresh();

		// The timed exit event is logged only in commons, and only if the enter timer started by
		// OnShowOvermap is positive.
		if(NetworkManager.currentOutpostType == OvermapOutpostType.Commons &&
		   UGen.GetEventTime("MiscEnterCommons") > 0.0f){
			UGen.GALogTimedEvent("MiscExitCommons", "MiscEnterCommons");
		}
	}


	public void UE_OnCloseButton()
	{
		OnHideOvermap();

		// The close button leaves the map for the selected destination. The home base node reloads
		// the player's own daldatec, and with no selection it falls back to commons.
		if (NetworkManager.isOvermap)
		{
			// A selected node with an outpost type of None that is not the home base only hides
			// the map; no destination is loaded.
			OvermapNode node = OvermapCamera.CurrentOvermapNodeSelected;
			if (node != null)
			{
				if (node == OvermapView.HomeBaseNode)
				{
					GameStateManager.LoadCurrentPersonalDaldatec();
				}
				else if (node.OutpostType != OvermapOutpostType.None)
				{
					SingleMonoBehaviour<GameStateManager>.instance.ExitToOutpost(node.OutpostType);
				}
			}
			else
			{
				GoToCommonsOutpost();
			}
		}
	}

	// helpers
	internal static bool AllowedToLeaveToyboxOutpost()
	{
		// Leaving is allowed when there is no player yet, no NUX manager, or the NUX is finished.
		return LoginManager.player == null || PersistantSingletonMonobehaviour<NUXManager>.instance == null ||
		       PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished;
	}

	void GoToCommonsOutpost()
	{
		int lobbyId = UGen.LobbyId(OvermapOutpostType.Commons);

		// While the NUX is unfinished, the commons request is redirected to the toybox lobby.
		if (!AllowedToLeaveToyboxOutpost()) {
			lobbyId = UGen.LobbyId(OvermapOutpostType.Toybox);
		}

		NetworkManager.SetLobbyId(lobbyId, true, false);
	}
	public void GoToBattleMode()
	{
		// Unlike the playground and quick play paths, the overmap is not hidden here before the
		// battle is queued.
		Open();
		SingleWindow<PlayTerminal>.instance?.QueueBattle(false, false);
		
	}

	public void GoToPlaygroundMode()
	{
		OnHideOvermap();
		Open();
		SingleWindow<PlayTerminal>.instance?.UE_QueuePlayground();
	}

	public void GoToQuickPlayMenu()
	{
        UGen.GALogEvent("Map_PLAY");
		OnHideOvermap();
		Open();

		SingleWindow<PlayTerminal>.instance?.OpenFromOvermap();
	}

	public void GoToCommons(int commonsIndex)
	{
		// Any outpost type not matched below is logged as "invalidOutpost". The three PVP tiers
		// are replaced by the type derived from the local player.
		OvermapOutpostType outpostType = NetworkManager.CommonsInstanceToOutpost(commonsIndex);
		string eventName = "invalidOutpost";

		switch(outpostType){
			case OvermapOutpostType.PVP_0:
			case OvermapOutpostType.PVP_1:
			case OvermapOutpostType.PVP_2:
				
				outpostType = BackyardBrawlUtils.GetBackyardBrawlOutpostType(PlayerCharacter.localInstance);
				BackyardBrawlUtils.PvPOutpostTypeToTier(outpostType);
				eventName = "Map_BACKYARD";
				break;
			case OvermapOutpostType.Commons:
				eventName = "Map_COMMONS";
				break;
			case OvermapOutpostType.Discovery:
				eventName = "Map_FINDER";
				break;
			case OvermapOutpostType.Movement:
				eventName = "Map_SPEEDWAY";
				break;
			case OvermapOutpostType.Toybox:
				eventName = "Map_TOYBOX";
				break;
		}
		UGen.GALogEvent(eventName);

		UGen.GALogEventWithCondition("D0Map_COMMONS",  (outpostType == OvermapOutpostType.Commons && LoginManager.IsD0));
		UGen.GALogEventWithCondition("D0Map_TOYBOX", (outpostType == OvermapOutpostType.Toybox && LoginManager.IsD0));
		UGen.GALogEventWithCondition("D0Map_BACKYARD", (outpostType == OvermapOutpostType.PVP_0 && LoginManager.IsD0)); 
		UGen.GALogEventWithCondition("D0Map_BACKYARD", (outpostType == OvermapOutpostType.PVP_1 && LoginManager.IsD0)); 
		UGen.GALogEventWithCondition("D0Map_BACKYARD", (outpostType == OvermapOutpostType.PVP_2 && LoginManager.IsD0));
		UGen.GALogEventWithCondition("D0Map_FINDER", (outpostType == OvermapOutpostType.Discovery && LoginManager.IsD0));
		UGen.GALogEventWithCondition("D0Map_SPEEDWAY", (outpostType == OvermapOutpostType.Movement && LoginManager.IsD0));

		OnHideOvermap();
		Close();
		// If the player is already in that outpost, only the screen event is logged and no lobby
		// change is requested.
		if(GameStateManager.IsCurrentOutpost(outpostType)) {
			UGen.GaLogScreenCommons(); 
		}
		else { 
			NetworkManager.SetLobbyId(UGen.LobbyId(outpostType), true, true);
		}

		// Selection uses commonsIndex plus one, matching the one-based node values used at
		// startup.
		UpdateLastNodeSelected(OvermapNodeType.Commons, commonsIndex + 1);
	}

	public void GoToHomeBase()
	{
		OnHideOvermap();
		Open();

		// The personal daldatec is loaded unless the player is already in a level they own.
		if (!NetworkManager.ownsLevel || !NetworkManager.isPersonalDaldatec)
		{
			GameStateManager.LoadPersonalDaldatec();							
		}
	}

	
	public void GoToVisitorHomeBase()
	{
		OvermapNode node = GetCurrentOvermapNodeSelected();
		// If the visitor home base is already selected, the map is simply hidden. Otherwise the
		// last visited home base is loaded, if there is one, without hiding the map here.
		if (node != null && node.HomeBaseType == OvermapHomeBaseType.VisitorHomeBase)
		{
			OnHideOvermap();
			Open();
			return;
		}
		
		if (OvermapView?.LastHomeBaseVisited != null)
		{
			SaveLoadManager.LoadPersonalDaldatec(OvermapView?.LastHomeBaseVisited);
		}
	}

	public void EnableOvermapView(bool enabled)
	{
		OvermapView.EnableView(enabled);
	}

	private void SetActiveGameObjectToOvermapCameraInEditor()
	{
	}
}
