/*
 * Runs the NPC conversation window. Show opens it for one NPC and one dialogue sequence, and
 * Display lays out one slide at a time. Each frame, Update eases the camera toward the NPC and
 * fades the slide's text in character by character. The player moves on with UE_Advance once a
 * slide has finished reading out and has no action or trigger, or with UE_InvokeAction, which
 * queues the slide's action for when the sequence ends. After the last slide, Complete closes the
 * window, marks the sequence complete, refreshes the NPC indicators and then runs any queued
 * action.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DialogueStyle = NPCDialogeStyleData.Style;
using EvviNex;

internal sealed class NPCDialogueView : SingleWindow<NPCDialogueView>
{
	/// <summary>
	/// Scene references set in the inspector; Display shows, hides and fills them for each slide.
	/// </summary>
	[Serializable]
	private class Components
	{
		[SerializeField]
		internal TextMeshProUGUI dialogueLabel;

		[SerializeField]
		internal GameObject iconContainer;

		[SerializeField]
		internal Image iconImage;

		[SerializeField]
		internal Image bobbingMarkerImage;

		[SerializeField]
		internal Image nameplateImage;

		[SerializeField]
		internal GameObject actionButtonContainer;

		[SerializeField]
		internal TextMeshProUGUI actionButtonLabel;

		[SerializeField]
		internal GameObject exitContainer;

		[SerializeField]
		internal GameObject questBackground;

		[SerializeField]
		internal GameObject genericBackground;

		[SerializeField]
		internal GameObject questHeader;

		[SerializeField]
		internal TextMeshProUGUI profileLevelLabel;

		[SerializeField]
		internal Image profileImage;

		[SerializeField]
		internal GameObject profileContainer;

		[SerializeField]
		internal RectTransform bubbleRectTransform;
	}

	/// <summary>
	/// Mixes inspector-tuned values (camera offset, animation duration and curve, character delay)
	/// with per-conversation state that Show and Display reset.
	/// </summary>
	[Serializable]
	private class Data
	{
		internal DialogueSequence sequence;

		/// <summary>
		/// Index into sequence.slides of the slide on screen; Advance moves it forward, and
		/// Complete runs once it reaches the slide count.
		/// </summary>
		internal int activeDialogueIndex;

		internal DialogueStyle style;

		[SerializeField]
		internal Vector3 cameraOffset;

		internal Vector3 cameraStartingPosition;

		internal Quaternion cameraStartingRotation;

		internal Quaternion subjectStartingRotation;

		internal bool cameraAnimating;

		[SerializeField]
		internal float cameraAnimationDuration;

		internal float cameraAnimationProgress;

		[SerializeField]
		internal AnimationCurve cameraAnimationSpeedOverDuration;

		internal NPCVoxel nPCVoxel;

		internal float nextCharTime;

		/// <summary>
		/// Readout position in characters. The readout ends when it exceeds the label's character
		/// count, so it goes one past the last character.
		/// </summary>
		internal int currentIndex;

		internal bool readingDialogue;

		/// <summary>
		/// Set when the slide has an action or a trigger. It blocks UE_Advance, so the slide can
		/// only be left through the action button or the exit.
		/// </summary>
		internal bool disallowAdvancement;

		/// <summary>
		/// Action id chosen with UE_InvokeAction. It runs only in Complete, and a later choice in
		/// the same sequence replaces it.
		/// </summary>
		internal string queuedAction;

		internal bool isQuest;

		/// <summary>
		/// Seconds between readout steps; each step reveals one more character.
		/// </summary>
		[SerializeField]
		internal float nextCharDelay = 0.1f;
	}

	[SerializeField]
	private Components _components;

	[SerializeField]
	private Data _data;

	/// <summary>
	/// UpdateCamera runs every frame, even when not animating, because it also keeps the manual
	/// camera flag set while the window is active.
	/// </summary>
	private void Update()
	{
		UpdateCamera();
		UpdateTextReadout();
	}

	/// <summary>
	/// Disabling the window also counts as a tutorial step: it asks the NUX manager, if there is
	/// one, to move past the welcome association target.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		PersistantSingletonMonobehaviour<NUXManager>.instance?.TryAdvanceTarget(NUXTarget.WelcomeAssociation);
	}

	/// <summary>
	/// Releases what the open window holds. It hands camera control back, stops any camera easing,
	/// hides the HUD and the NPC background, and tells the tutorial the sequence ended without a
	/// cancel.
	/// </summary>
	public override void Pop()
	{
		base.Pop();
		CameraManager.IsManualCameraUpdate = false;
		_data.cameraAnimating = false;
		HUDDirector.instance.HideAll();
		NPCBackgroundFader.instance.Hide();
		HUDTutorial.instance.OnDialogueSequenceComplete(false);
	}

	/// <summary>
	/// Exit button handler. The tutorial receives true here and then false again from Pop.
	/// </summary>
	public void UE_CloseCancel()
	{
		HUDTutorial.instance.OnDialogueSequenceComplete(true);
		Pop();
	}

	/// <summary>
	/// Only admins can leave a conversation with escape or back; for everyone else the key does
	/// nothing here.
	/// </summary>
	public override void OnEscapeBack()
	{
		if (LoginManager.isAdmin)
		{
			base.OnEscapeBack();
		}
	}

	/// <summary>
	/// Opens the window on the first slide of the sequence with the given style. The quest flag
	/// picks the quest background, and on quest sequences slides with an action show the quest
	/// header.
	/// </summary>
	internal void Show(NPCVoxel nPCVoxel, DialogueSequence sequence, DialogueStyle style, bool quest)
	{
		_data.style = style;
		_data.nPCVoxel = nPCVoxel;
		_data.activeDialogueIndex = 0;
		_data.sequence = sequence;
		// Resets the marker to the default sprite, because Display puts the completion sprite on
		// it for the last slide of a previous sequence.
		_components.bobbingMarkerImage.sprite = style.defaultBobSprite;
		_components.nameplateImage.sprite = style.nameplateGraphic;
		_components.bobbingMarkerImage.color = style.bobColor;
		Push(false);
		Display(_data.activeDialogueIndex);
		_data.cameraAnimating = true;
		_data.cameraAnimationProgress = 0f;
		// The camera's current pose and the NPC's current rotation become the start of the easing.
		// UpdateCamera keeps using this NPC rotation even if the NPC turns afterwards.
		_data.cameraStartingPosition = CameraManager.instance.transform.position;
		_data.cameraStartingRotation = CameraManager.instance.transform.rotation;
		_data.subjectStartingRotation = nPCVoxel.transform.rotation;
		_data.queuedAction = null;
		_components.genericBackground.SetActive(!quest);
		_components.questBackground.SetActive(quest);
		_data.isQuest = quest;
		NPCBackgroundFader.instance.Place(_data.nPCVoxel);
		// Starts an enter timer for the first matching outpost only; Complete logs the matching
		// exit events against these names.
		if (GameStateManager.IsToyboxOutpost)
		{
			UGen.SetEventTime("ToyBoxNPCBriefingEnter");
			return;
		}
		if (GameStateManager.IsCommonsOutpost)
		{
			UGen.SetEventTime("CommonsNPCBriefingEnter");
			return;
		}
		if (GameStateManager.IsDiscoveryOutpost)
		{
			UGen.SetEventTime("FindersNPCBriefingEnter");
			return;
		}
		if (GameStateManager.IsMovementOutpost)
		{
			UGen.SetEventTime("SpeedwayNPCBriefingEnter");
		}
	}

	/// <summary>
	/// Lays out one slide and restarts the readout. It also tells the NPC it is speaking, which
	/// ReadoutComplete undoes.
	/// </summary>
	private void Display(int dialogueIndex)
	{
		_data.nPCVoxel.StartedSpeaking();
		HUDDirector.instance.HideAll();
		_data.readingDialogue = true;
		_components.bobbingMarkerImage.gameObject.SetActive(false);
		DialogueSequence.Slide slide = _data.sequence.slides[dialogueIndex];
		// On the last slide the marker switches to the sequence-complete sprite; in a one-slide
		// sequence that is the first slide.
		if (dialogueIndex == _data.sequence.slides.Length - 1)
		{
			_components.bobbingMarkerImage.sprite = _data.style.sequenceCompleteBobSprite;
		}
		_components.dialogueLabel.text = PreprocessText(slide.text);
		bool hasAction = !slide.action.IsNullOrEmpty();
		_components.questHeader.SetActive(_data.isQuest && hasAction);
		_components.actionButtonContainer.SetActive(hasAction);
		// The action id is shown by its display name from the style data; with no action the label
		// is emptied.
		_components.actionButtonLabel.text = (hasAction ? NPCManager.instance.nPCDialogeStyleData.GetActionNameById(slide.action) : string.Empty);
		Vector2 anchoredPosition = _components.bubbleRectTransform.anchoredPosition;
		// Each slide sets its own vertical bubble position and leaves the horizontal position
		// unchanged.
		anchoredPosition.y = slide.bubbleOffsetVertical;
		_components.bubbleRectTransform.anchoredPosition = anchoredPosition;
		// A trigger runs as soon as the slide is displayed, unlike an action, which waits for the
		// player.
		bool hasTrigger = !slide.trigger.IsNullOrEmpty();
		if (hasTrigger)
		{
			InternalActionManager.Invoke(slide.trigger);
		}
		_data.disallowAdvancement = hasAction || hasTrigger;
		_components.exitContainer.SetActive(hasAction || hasTrigger);
		_components.iconContainer.SetActive(value: false);
		_components.profileContainer.gameObject.SetActive(value: false);
		// The icon id profile_widget shows the player's own portrait and level instead of a
		// sprite; any other id is looked up as an icon. Both containers are hidden first, so a
		// previous slide's icon never stays on screen.
		if (!slide.icon.IsNullOrEmpty())
		{
			if (slide.icon == "profile_widget")
			{
				_components.profileContainer.gameObject.SetActive(value: true);
				AvatarPortraitCache.Get(LoginManager.ugid, _components.profileImage);
				_components.profileLevelLabel.text = ProgressionDataManager.PlayerLevel.ToString();
			}
			else
			{
				_components.iconContainer.SetActive(value: true);
				_components.iconImage.sprite = NPCManager.instance.nPCDialogeStyleData.GetIconById(slide.icon);
			}
		}
		// Setting nextCharTime to now lets the first readout step happen on the next Update.
		_data.nextCharTime = Time.time;
		_data.currentIndex = 0;
		ClearColors();
	}

	/// <summary>
	/// Replaces the [PLAYERNAME] token with the logged-in player's name and leaves the rest of the
	/// text unchanged.
	/// </summary>
	private string PreprocessText(string text)
	{
		text = text.Replace("[PLAYERNAME]", LoginManager.player.name);
		return text;
	}

	/// <summary>
	/// Hides every character by setting the alpha of its four quad vertices to zero.
	/// ForceMeshUpdate must run first, so that textInfo describes the new text rather than the
	/// previous slide's.
	/// </summary>
	private void ClearColors()
	{
		_components.dialogueLabel.ForceMeshUpdate(true);
		TMP_TextInfo textInfo = _components.dialogueLabel.textInfo;
		int characterCount = textInfo.characterCount;
		for (int i = 0; i < characterCount; i++)
		{
			int materialReferenceIndex = textInfo.characterInfo[i].materialReferenceIndex;
			Color32[] colors = textInfo.meshInfo[materialReferenceIndex].colors32;
			int vertexIndex = textInfo.characterInfo[i].vertexIndex;
			colors[vertexIndex].a = 0;
			colors[++vertexIndex].a = 0;
			colors[++vertexIndex].a = 0;
			colors[++vertexIndex].a = 0;
		}
		_components.dialogueLabel.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
	}

	private void UpdateTextReadout()
	{
		// Runs at most one step per nextCharDelay, and only while a slide is reading out.
		if (!_data.readingDialogue || Time.time < _data.nextCharTime)
		{
			return;
		}
		TMP_TextInfo textInfo = _components.dialogueLabel.textInfo;
		int characterCount = textInfo.characterCount;
		// Guards the finished case; by then ReadoutComplete has already run, once currentIndex
		// passed the count.
		if (_data.currentIndex > characterCount)
		{
			return;
		}
		_data.currentIndex++;
		for (int i = characterCount - 1; i >= 0; i--)
		{
			int materialReferenceIndex = textInfo.characterInfo[i].materialReferenceIndex;
			Color32[] colors = textInfo.meshInfo[materialReferenceIndex].colors32;
			int vertexIndex = textInfo.characterInfo[i].vertexIndex;
			// Characters up to currentIndex are opaque, and the next ten fade out linearly. With
			// currentIndex 3, character 8 gets 1 - 5/10 = 0.5, which the byte cast stores as 127;
			// character 13 and beyond get 0.
			byte alpha = (byte)((float)((i > _data.currentIndex) ? Mathf.Clamp(1f - (float)(i - _data.currentIndex) / 10f, 0f, 1f) : 1f) * 255f);
			colors[vertexIndex].a = alpha;
			colors[++vertexIndex].a = alpha;
			colors[++vertexIndex].a = alpha;
			colors[++vertexIndex].a = alpha;
		}
		_components.dialogueLabel.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
		// With 20 characters and the default 0.1 s delay, the readout takes 21 steps, the first on
		// the frame after Display, so it ends about two seconds later. Empty text ends on the
		// first step.
		_data.nextCharTime = Time.time + _data.nextCharDelay;
		if (_data.currentIndex > characterCount)
		{
			ReadoutComplete();
		}
	}

	private void ReadoutComplete()
	{
		_data.readingDialogue = false;
		_components.bobbingMarkerImage.gameObject.SetActive(true);
		_data.nPCVoxel.StoppedSpeaking();
	}

	/// <summary>
	/// Moves to the next slide, or finishes the conversation when there is none left.
	/// </summary>
	private void Advance()
	{
		_data.activeDialogueIndex++;
		if (_data.activeDialogueIndex >= _data.sequence.slides.Length)
		{
			Complete();
		}
		else
		{
			Display(_data.activeDialogueIndex);
		}
	}

	private void Complete()
	{
		// Records one more NPC talked to, tagged with the NPC's character number as a string. The
		// window is popped before the sequence is marked complete and the indicators are
		// refreshed, and the queued action runs last, after the window has closed.
		ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.NPCTalkedTo, 1, ((int)_data.nPCVoxel.nPCCharacter).ToString());
		Pop();
		_data.sequence.SetComplete();
		NPCManager.instance.RefreshIndicators();
		if (_data.queuedAction != null)
		{
			InternalActionManager.Invoke(_data.queuedAction);
		}
		// Every exit event is logged; each call names one outpost type together with the enter
		// timer that Show may have started for it.
		UGen.GALogTimedEventByOutpostType("ToyBoxNPCBriefingExit", "ToyBoxNPCBriefingEnter", OvermapOutpostType.Toybox, false);
		UGen.GALogTimedEventByOutpostType("CommonsNPCBriefingExit", "CommonsNPCBriefingEnter", OvermapOutpostType.Commons, false);
		UGen.GALogTimedEventByOutpostType("FindersNPCBriefingExit", "FindersNPCBriefingEnter", OvermapOutpostType.Discovery, false);
		UGen.GALogTimedEventByOutpostType("SpeedwayNPCBriefingExit", "SpeedwayNPCBriefingEnter", OvermapOutpostType.Movement, false);
	}

	/// <summary>
	/// Eases the camera from its pose at Show to a point cameraOffset away from the NPC, turned by
	/// the NPC's starting rotation. The move takes cameraAnimationDuration seconds and is shaped by
	/// the speed curve.
	/// </summary>
	private void UpdateCamera()
	{
		CameraManager.IsManualCameraUpdate = true;
		if (!_data.cameraAnimating)
		{
			return;
		}
		if (_data.nPCVoxel != null)
		{
			Vector3 targetPosition = _data.nPCVoxel.transform.position + _data.subjectStartingRotation * _data.cameraOffset;
			float t = _data.cameraAnimationProgress / _data.cameraAnimationDuration;
			t = _data.cameraAnimationSpeedOverDuration.Evaluate(t);
			CameraManager.instance.transform.position = Vector3.Lerp(_data.cameraStartingPosition, targetPosition, t);
			// The camera ends up facing opposite to the NPC's starting forward direction. Position
			// and rotation use the same curved t.
			CameraManager.instance.transform.rotation = Quaternion.Lerp(_data.cameraStartingRotation, Quaternion.LookRotation(_data.subjectStartingRotation * -Vector3.forward), t);
			_data.cameraAnimationProgress += Time.deltaTime;
		}
		// Easing stops once the elapsed time reaches the duration; the elapsed time only advances
		// while the NPC reference is set.
		_data.cameraAnimating = _data.cameraAnimationProgress < _data.cameraAnimationDuration;
	}

	/// <summary>
	/// Does nothing while the text is still reading out, or when the slide has an action or a
	/// trigger.
	/// </summary>
	public void UE_Advance()
	{
		if (!_data.disallowAdvancement && !_data.readingDialogue)
		{
			Advance();
		}
	}

	/// <summary>
	/// Action button handler: it queues the current slide's action and advances, so the action runs
	/// only when the sequence completes.
	/// </summary>
	public void UE_InvokeAction()
	{
		_data.queuedAction = _data.sequence.slides[_data.activeDialogueIndex].action;
		Advance();
	}
}
