/*
 * Steps through a list of dialogue bubbles one at a time while easing the main camera toward a
 * shared subject transform. Show activates the object, rewinds to the first bubble, and records
 * the camera's and subject's starting poses. Update then moves the camera each frame until the
 * animation duration has passed. A bubble finishing reveals the advance button. The button, or a
 * bubble's forced advance, calls UE_AdvanceSequence, which shows the next bubble or, past the last
 * one, returns camera control and raises both completion callbacks. cameraSubject is static, so
 * all sequences share one subject.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using System.Linq;
using System;

/// <summary>
/// Handles a sequence of character dialogue bubbles.
/// </summary>
sealed class CharacterDialogueSequence : MonoBehaviour
{
  // STATIC PROPERTIES

  internal static Transform cameraSubject;

  // INSPECTOR

  [SerializeField] Components _components;
  [SerializeField] Data _data;
  [SerializeField] Events _events;

  // INTERNAL

  internal float ShowDelay => _data.showDelay;
  internal Action onCameraAnimationComplete = delegate { };
  /// <summary>
  /// Code-side completion hook, raised together with the inspector UnityEvent. It starts as an
  /// empty delegate so Invoke works with no subscribers.
  /// </summary>
  internal Action onSequenceComplete = delegate { };

  // PRIVATE

  void Awake()
  {
    Initialize();
  }

  void Update()
  {
    UpdateCamera();
  }

  /// <summary>
  /// Must run before any advancing. It resets the bubble index and animation progress and captures
  /// the camera pose that UpdateCamera uses as its lerp start.
  /// </summary>
  internal void Show()
  {
    gameObject.SetActive(true);
    _data.cameraAnimationProgress = 0f;
    _data.cameraAnimating = true;
    _data.activeCharacterDialogueBubbleIndex = 0;
    ShowOnlyActiveBubble();

    _data.cameraStartingPosition = CameraManager.instance.transform.position;
    _data.cameraStartingRotation = CameraManager.instance.transform.rotation;
    _data.cameraStartingRotation = CameraManager.instance.transform.rotation;

    // The subject's rotation is captured once here. The camera's target offset and facing
    // therefore ignore any later turning of the subject.
    if (cameraSubject)
    {
      _data.subjectStartingRotation = cameraSubject.transform.rotation;
    }
  }

  void Initialize()
  {
    // Subscribed once in Awake rather than in Show, so showing the sequence again does not stack
    // handlers.
    foreach (CharacterDialogueBubble x in _components.characterDialogueBubbles)
    {
      x.onComplete += AllowAdvancement;
      x.forcedAdvance += UE_AdvanceSequence;
    }
  }

  internal void Replace(string oldValue, string newValue)
  {
    foreach (var characterDialogueBubble in _components.characterDialogueBubbles)
    {
      characterDialogueBubble.Replace(oldValue, newValue);
    }
  }

  void ShowOnlyActiveBubble()
  {
    for (int i = 0; i < _components.characterDialogueBubbles.Count; i++)
    {
      _components.characterDialogueBubbles[i].Show(
        i == _data.activeCharacterDialogueBubbleIndex
      );
    }
  }

  void AllowAdvancement()
  {
    _components.advanceSequenceButtonContainer.SetActive(true);
  }

  void UpdateCamera()
  {
    // With noCamera set, this returns before taking manual camera control, so player camera input
    // is left alone.
    if (_data.noCamera) { return; }

    // disable player input
    CameraManager.IsManualCameraUpdate = true;

    // Manual camera update is set every frame before this check. The camera therefore stays locked
    // after the animation ends, until the sequence completes.
    if (!_data.cameraAnimating) { return; }

    if (cameraSubject != null)
    {
      // The target is the subject's current position plus cameraOffset rotated by the captured
      // rotation. For example, offset (0,2,3) on an unrotated subject ends 2 up and 3 along world
      // forward.
      Vector3 finalCameraPosition = cameraSubject.transform.position + _data.subjectStartingRotation * _data.cameraOffset;

      // Normalised time is remapped through the curve, so the curve shapes the easing. For
      // example, 0.5 s into a 2 s duration evaluates the curve at 0.25.
      float progress = _data.cameraAnimationProgress / _data.cameraAnimationDuration;
      progress = _data.cameraAnimationSpeedOverDuration.Evaluate(progress);

      CameraManager.instance.transform.position = Vector3.Lerp(
        _data.cameraStartingPosition,
        finalCameraPosition,
        progress
      );

      // The end rotation faces opposite the subject's captured forward direction.
      CameraManager.instance.transform.rotation = Quaternion.Lerp(
        _data.cameraStartingRotation,
        Quaternion.LookRotation(_data.subjectStartingRotation * -Vector3.forward),
        progress
      );

      _data.cameraAnimationProgress += Time.deltaTime;
    }

    // Progress only advances while a subject exists. Without one, cameraAnimating stays true
    // unless the duration is zero or less.
    _data.cameraAnimating = _data.cameraAnimationProgress < _data.cameraAnimationDuration;
  }

  /// <summary>
  /// Same teardown as passing the last bubble in UE_AdvanceSequence, but usable at any index.
  /// </summary>
  internal void ForceComplete()
  {
    CameraManager.IsManualCameraUpdate = false;
    gameObject.SetActive(false);
    onSequenceComplete.Invoke();
    _events.onSequenceComplete.Invoke();
  }

  // UE Hooks

  public void UE_AdvanceSequence()
  {
    _components.advanceSequenceButtonContainer.SetActive(false);

    _data.activeCharacterDialogueBubbleIndex++;

    // For example, with three bubbles the third advance makes the index 3, which ends the sequence
    // instead of showing a bubble.
    if (_data.activeCharacterDialogueBubbleIndex >= _components.characterDialogueBubbles.Count)
    {
      CameraManager.IsManualCameraUpdate = false;
      gameObject.SetActive(false);
      onSequenceComplete.Invoke();
      _events.onSequenceComplete.Invoke();

      return;
    }

    ShowOnlyActiveBubble();
  }

  [Serializable] class Components
  {
    [SerializeField] internal List<CharacterDialogueBubble> characterDialogueBubbles;
    [SerializeField] internal GameObject advanceSequenceButtonContainer;
  }

  /// <summary>
  /// Serialized fields are tuning values; the others are runtime state rewritten by Show and
  /// UpdateCamera.
  /// </summary>
  [Serializable] class Data
  {
    internal int activeCharacterDialogueBubbleIndex;
    [SerializeField] internal float showDelay;

    [SerializeField] internal bool noCamera;
    internal bool updateCamera;
    [SerializeField] internal Vector3 cameraOffset;
    internal Vector3 cameraStartingPosition;
    internal Quaternion cameraStartingRotation;
    internal Quaternion subjectStartingRotation;
    internal bool cameraAnimating;
    [SerializeField] internal float cameraAnimationDuration;
    internal float cameraAnimationProgress = 0f;
    [SerializeField] internal AnimationCurve cameraAnimationSpeedOverDuration;
  }

  [Serializable] class Events
  {
    [SerializeField] internal UnityEvent onSequenceComplete;
  }
}
