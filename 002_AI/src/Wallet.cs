/*
 * Places the wallet HUD either in front of open windows or at its neutral layer, deciding again
 * every LateUpdate. UpdateVisibility works out from the open windows and modals whether the wallet
 * belongs in front. UpdateOrder then sets the canvas sorting and the container position, and
 * UpdateActiveStates shows or hides the container and the camera button. The previous sorting
 * order tells UpdateOrder whether the wallet is entering or leaving the front. Emote panel
 * transitions are forwarded to inspector events.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal sealed class Wallet : HUDBehaviour<Wallet>
{
	[Serializable]
	private class Components
	{
		[SerializeField]
		internal Canvas canvas;

		[SerializeField]
		internal GameObject container;

		[SerializeField]
		internal RectTransform containerRectTransform;

		[SerializeField]
		internal GameObject cameraButton;

		[SerializeField]
		internal HorizontalLayoutGroup horizontalLayoutGroup;

		[SerializeField]
		internal Stimuli stimuli;
	}

	[Serializable]
	private class Events
	{
		[SerializeField]
		internal UnityEvent onShowCompact;

		[SerializeField]
		internal UnityEvent onCompactToAdvanced;

		[SerializeField]
		internal UnityEvent onAdvancedToCompact;

		[SerializeField]
		internal UnityEvent onCompactToHide;
	}

	[Serializable]
	private class Data
	{
		[SerializeField]
		internal Vector2 frontContainerPosition;

		internal Vector2 storedContainerPosition;
	}

	[SerializeField]
	private Components _components;

	[SerializeField]
	private Data _data = new Data();

	[SerializeField]
	private Events _events;

	private const int NUETRAL_SORT_INDEX = 3;

	protected override GameObject container => _components.container;

	protected override void Awake()
	{
		base.Awake();
		_components.canvas.sortingOrder = NUETRAL_SORT_INDEX;
	}

	private void LateUpdate()
	{
		UpdateVisibility();
	}

	private void UpdateVisibility()
	{
		// Nothing is updated while no OvermapManager instance exists.
		if ((bool)PersistantSingletonMonobehaviour<OvermapManager>.instance)
		{
			bool front = false;
			if (WindowManager.hasAnyOpenWindow || (SingleWindow<AvatarCustomizationController>.instance.isOpen && LoginManager.user.isActivated))
			{
				front = front || SingleMonoBehaviour<MarketplaceController>.instance.IsCurrencyModalOpen;
				front = front || SingleMonoBehaviour<MarketplaceController>.instance.IsPurchaseConfirmModalOpen;
				front = front || SingleWindow<AvatarCustomizationController>.instance.isOpen;
				front = front || SingleWindow<EndOfMatchRewardsManager>.instance.isActiveAndEnabled;
				front = front || SingleWindow<QuestView>.instance.isActiveAndEnabled;
				front = front || SingleWindow<InventoryGadgetInfoMenuController>.instance.isActiveAndEnabled;
				front = front || SingleWindow<GizmoInspector>.instance.isActiveAndEnabled;
			}
			// A purchase in progress outside the build palette, or an open error dialog, keeps the
			// wallet back even when a window asked for front.
			if (CatalogItemDisplay.PurchaseInProgress && !BuildPaletteController.isActive)
			{
				front = false;
			}
			if (SingleModalContent<DialogBox>.instance.IsErrorAndOpen)
			{
				front = false;
			}
			UpdateOrder(front);
			UpdateActiveStates(front);
		}
	}

	private void UpdateOrder(bool front)
	{
		int sortingOrder = _components.canvas.sortingOrder;
		// Front uses sorting order 32767 on the Top layer.
		_components.canvas.sortingOrder = ((!front) ? NUETRAL_SORT_INDEX : 32767);
		_components.canvas.sortingLayerName = ((!front) ? "Default" : "Top");
		// The position is stored only on the frame the wallet leaves the neutral order. Later
		// front frames therefore do not overwrite it with the front position.
		if (front && sortingOrder == NUETRAL_SORT_INDEX)
		{
			_data.storedContainerPosition = _components.containerRectTransform.anchoredPosition;
		}
		if (front)
		{
			_components.stimuli.PauseAll();
			_components.containerRectTransform.anchoredPosition = _data.frontContainerPosition;
		}
		else if (sortingOrder != NUETRAL_SORT_INDEX && !front)
		{
			// The stored position is restored only on the first frame after leaving the front,
			// because the next frame sees the neutral order again.
			_components.containerRectTransform.anchoredPosition = _data.storedContainerPosition;
		}
	}

	private void UpdateActiveStates(bool front)
	{
		// In an outpost or personal daldatec the container stays visible while closed. Elsewhere,
		// while the HUD is active, or during a minigame session, it hides unless it is in front.
		bool hideUnlessFront = !GameStateManager.IsInOutpost && !NetworkManager.isPersonalDaldatec && !GameStateManager.IsBuildOutpost;
		hideUnlessFront = hideUnlessFront || !HUDBehaviour<HUDBase>.instance.gameObject.activeInHierarchy;
		hideUnlessFront = hideUnlessFront || MiniGame.OutpostRace.SessionIsActive || BackyardBrawlMiniGame.SessionIsActive;
		_components.container.SetActive(!(!front && hideUnlessFront));
		_components.cameraButton.SetActive(!front);
		// Outside the front, an open menu or a visible overmap hides the container whatever the
		// checks above gave.
		if (!front && (SingleMonoBehaviour<GameStateManager>.instance.menuOn || OvermapManager.IsOverMapVisible))
		{
			_components.container.SetActive(value: false);
		}
	}

	/// <summary>
	/// Only these four transitions raise an event. Any other pair, such as Advanced to Hide or an
	/// unchanged state, does nothing.
	/// </summary>
	internal void SetEmotePanelState(EmotePanelState currentMode, EmotePanelState targetMode)
	{
		if (currentMode == EmotePanelState.Advanced && targetMode == EmotePanelState.Compact)
		{
			_events.onAdvancedToCompact.Invoke();
		}
		else if (currentMode == EmotePanelState.Compact && targetMode == EmotePanelState.Hide)
		{
			_events.onCompactToHide.Invoke();
		}
		else if (currentMode == EmotePanelState.Compact && targetMode == EmotePanelState.Advanced)
		{
			_events.onCompactToAdvanced.Invoke();
		}
		else if (currentMode == EmotePanelState.Hide && targetMode == EmotePanelState.Compact)
		{
			_events.onShowCompact.Invoke();
		}
	}

	internal override void RefreshForContext()
	{
	}

	internal override void Refresh()
	{
	}
}
