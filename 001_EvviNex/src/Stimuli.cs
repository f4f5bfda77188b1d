/*
 * Runs a list of configured UI animations on a RectTransform, each wrapping a StimuliData that is
 * stepped with a normalized 0–1 progression. The work is split across the frame. Update advances
 * and applies the playing animations, LateUpdate finds finished ones and loops, stops or chains
 * them, and OnRenderObject clears the progressed flags and wraps shared progress back to 0. Each
 * animation counts time either in its own progress field or in its StimuliData's progress. The UE_
 * methods take string ids, and the component values captured on Awake can be restored.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.Events;
using Unity.Mathematics;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public sealed class Stimuli : MonoBehaviour
{
    /// <summary>
    /// Set on Awake only when the transform is a RectTransform. graphic and canvasGroup stay null
    /// in that case or when the component is missing, and each starting snapshot is taken only when
    /// its component exists.
    /// </summary>
    internal RectTransform rectTransform;
    RectTransformData _startingRectTransformData;
    internal CanvasGroup canvasGroup;
    CanvasGroupData _startingCanvasGroupData;
    internal Graphic graphic;
    GraphicData _startingGraphicData;

    [InfoBox("An animations dynamics apply in array order ( EX: A looping bouncing button with a click animation will only work if the click animation proceeds in the array.", InfoMessageType.Warning)]
    [SerializeField]
    StimuliAnimation[] _stimuliAnimations;

    /// <summary>
    /// Components must be found first, because auto-play may read the sibling index from
    /// rectTransform.
    /// </summary>
    void Awake()
    {
        SelfPopulateComponentsAndData();
        HandleAutoPlay( true );
    }

    /// <summary>
    /// On first activation this runs after Awake, so playOnEnable entries play here rather than in
    /// the Awake call.
    /// </summary>
    void OnEnable()
    {
        HandleAutoPlay( false );
    }

    void Update()
    {
        StepAnimations();
    }

    void LateUpdate()
    {
        HandlePlayStates();
    }

    void OnRenderObject()
    {
        HandleProgressionStates();
    }

    /// <summary>
    /// Null or empty ids, and ids with no match, are ignored. With duplicate ids, Array.Find
    /// returns only the first entry.
    /// </summary>
    public void UE_Play( string id )
    {
        if ( id == null || id == string.Empty )
        {
            return;
        }

        StimuliAnimation animation = Array.Find( _stimuliAnimations, s => s.id == id );

        if (animation == null)
        {
            return;
        }
        
        Play( animation );
    }

    public void UE_Pause( string id )
    {
        StimuliAnimation animation = Array.Find( _stimuliAnimations, s => s.id == id );

        if (animation == null)
        {
            return;
        }
        
        Pause( animation );
    }

    /// <summary>
    /// Restores only the components that were captured on Awake, so nothing changes on a
    /// non-RectTransform object.
    /// </summary>
    public void UE_RevertToStartingDynamics()
    {
        RevertComponentData();
    }

    public void UE_HelpersSetAsFirstSibling()
    {
        gameObject.transform.SetAsFirstSibling();
    }

    public void UE_HelpersSetAsLastSibling()
    {
        gameObject.transform.SetAsLastSibling();
    }

    public void UE_HelpersSetParent(Transform transform)
    {
        gameObject.transform.SetParent( transform );
    }

    public void UE_HelpersDestroy()
    {
        Object.Destroy( gameObject );
    }

    public void PlayFirst()
    {
        if ( _stimuliAnimations == null || _stimuliAnimations.Length == 0 )
        {
            return;
        }

        Play( _stimuliAnimations[0] );
    }
    
    /// <summary>
    /// Returns before looking for Graphic or CanvasGroup when the transform is not a RectTransform.
    /// StepAnimations also stops early in that case.
    /// </summary>
    void SelfPopulateComponentsAndData()
    {
        rectTransform = transform as RectTransform;

        if ( rectTransform == null )
        {
            return;
        }
        
        _startingRectTransformData = new RectTransformData( rectTransform );

        graphic = gameObject.GetComponent<Graphic>();
        
        if ( graphic != null )
        {
            _startingGraphicData = new GraphicData( graphic );
        }
        
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
        
        if ( canvasGroup != null )
        {
            _startingCanvasGroupData = new CanvasGroupData( canvasGroup );
        }
    }
    
    void RevertComponentData()
    {
        if ( rectTransform != null )
        {
            _startingRectTransformData.ApplyTo( rectTransform );
        }

        if (canvasGroup != null)
        {
            _startingCanvasGroupData.ApplyTo( canvasGroup );
        }

        if ( graphic != null )
        {
            _startingGraphicData.ApplyTo(graphic);
        }
    }
    
    void Play(StimuliAnimation stimuliAnimation)
    {
        if ( stimuliAnimation.pauseAllOnPlay )
        {
            PauseAll();
        }
        if ( !stimuliAnimation.useLocalProgress && stimuliAnimation.stimuliData.progress == stimuliAnimation.stimuliData.duration)
        {
            stimuliAnimation.progress = 0f;
        }
        if ( stimuliAnimation.resetProgressOnPlay )
        {
            stimuliAnimation.progress = 0f;
            stimuliAnimation.stimuliData.progress = 0f;
        }
        // Play steps the animation itself below, so this flag makes StepAnimations skip it once.
        // If Play runs after Update, for example from a chain in LateUpdate, the skip falls on the
        // next frame.
        stimuliAnimation.playedThisFrame = true;
        stimuliAnimation.playing = true;
        // Comes after the reset, so a random local start overrides resetProgressOnPlay. The value
        // lies between 0 and the duration in seconds.
        if ( stimuliAnimation.useLocalProgress && stimuliAnimation.setRandomLocalProgress )
        {
            stimuliAnimation.progress = UnityEngine.Random.Range( 0f, stimuliAnimation.stimuliData.duration );
        }
        // Applies the current progression at once rather than waiting for the next Update.
        StepAnimation(stimuliAnimation);
        stimuliAnimation.onPlay.Invoke();
    }

    /// <summary>
    /// Only clears playing and keeps progress, so a later Play resumes unless one of Play's resets
    /// applies.
    /// </summary>
    public void PauseAll()
    {
        foreach ( StimuliAnimation stimuliAnimation in _stimuliAnimations )
        {
            stimuliAnimation.playing = false;
        }
    }
    
    void Pause(StimuliAnimation stimuliAnimation)
    {
        stimuliAnimation.playing = false;
    }
    
    void Stop(StimuliAnimation stimuliAnimation)
    {
        stimuliAnimation.playing = false;
    }
    
    /// <summary>
    /// Each entry plays at most once per call, because the checks form an else-if chain. The
    /// first-sibling check ignores awakeNotEnable, so such an entry at sibling index 0 plays in
    /// both the Awake call and the OnEnable call.
    /// </summary>
    void HandleAutoPlay(bool awakeNotEnable)
    {
        if ( _stimuliAnimations == null )
        {
            return;
        }

        foreach ( StimuliAnimation stimuliAnimation in _stimuliAnimations )
        {
            if ( stimuliAnimation.playOnAwake & awakeNotEnable )
            {
                Play( stimuliAnimation );
            }
            else if ( stimuliAnimation.playOnEnable && !awakeNotEnable )
            {
                Play( stimuliAnimation );
            }
            else if ( stimuliAnimation.playOnEnableIfFirstSibling && rectTransform.GetSiblingIndex() == 0 )
            {
                Play( stimuliAnimation );
            }
        }
    }

    void StepAnimations()
    {
        if ( rectTransform == null )
        {
            return;
        }
        if ( _stimuliAnimations == null )
        {
            return;
        }

        for (int i = 0; i < _stimuliAnimations.Length; i++)
        {
            StimuliAnimation stimuliAnimation = _stimuliAnimations[i];

            // Skips entries that Play already stepped this frame and clears the flag for the next
            // frame.
            if ( stimuliAnimation.playedThisFrame )
            {
                stimuliAnimation.playedThisFrame = false;
                continue;
            }

            StepAnimation( stimuliAnimation );
        }
    }

    void StepAnimation(StimuliAnimation stimuliAnimation)
    {
        if ( !stimuliAnimation.playing )
        {
            return;
        }

        // The progressed flag lets shared progress advance only once until HandleProgressionStates
        // clears it after rendering. This way, several entries holding the same StimuliData object
        // don't add the frame time twice.
        if ( !stimuliAnimation.useLocalProgress && !stimuliAnimation.stimuliData.progressed )
        {
            // Clamped to the duration so the completion check can match. For example, progress
            // 0.95 with duration 1 and deltaTime 0.1 gives 1.0.
            stimuliAnimation.stimuliData.progress = math.min(stimuliAnimation.stimuliData.progress + Time.deltaTime, stimuliAnimation.stimuliData.duration);
            stimuliAnimation.stimuliData.progressed = true;
        }
        else if ( stimuliAnimation.useLocalProgress )
        {
            stimuliAnimation.progress = math.min(stimuliAnimation.progress + Time.deltaTime, stimuliAnimation.stimuliData.duration);
        }

        // Progress in seconds is divided by the duration and clamped to 0–1, so 0.5 seconds of a
        // 2-second animation steps at 0.25.
        float progression = ( stimuliAnimation.useLocalProgress ? stimuliAnimation.progress : stimuliAnimation.stimuliData.progress ) / stimuliAnimation.stimuliData.duration;

        stimuliAnimation.stimuliData.Step( this, math.saturate( progression ) );
    }

    /// <summary>
    /// Runs in LateUpdate, after every Update has stepped and before OnRenderObject wraps shared
    /// progress, so a finished shared animation is still seen at its full duration here.
    /// </summary>
    void HandlePlayStates()
    {
        if (_stimuliAnimations == null)
        {
            return;
        }

        for (int i = 0; i < _stimuliAnimations.Length; i++)
        {
            StimuliAnimation stimuliAnimation = _stimuliAnimations[i];

            if ( stimuliAnimation.playing )
            {
                if ( !stimuliAnimation.useLocalProgress && stimuliAnimation.stimuliData.progress >= stimuliAnimation.stimuliData.duration )
                {
                    CompleteProgression(stimuliAnimation);
                }
                else if ( stimuliAnimation.useLocalProgress && stimuliAnimation.progress >= stimuliAnimation.stimuliData.duration )
                {
                    CompleteProgression(stimuliAnimation);
                }
            }
        }
    }

    void CompleteProgression(StimuliAnimation stimuliAnimation)
    {
        // Looping entries stay playing. Their shared progress is left for HandleProgressionStates
        // to wrap, and local progress is zeroed at the end of this method.
        if ( stimuliAnimation.stimuliData.loop )
        {
            stimuliAnimation.playing = true;
            stimuliAnimation.onLoopEnd.Invoke();
        }
        else
        {
            if ( stimuliAnimation.playNextSiblingOnComplete )
            {
                // Hands the same id to the next sibling's Stimuli, if it has one, so a run of
                // siblings can play in sequence. The last child has no next sibling.
                int siblingIndex = rectTransform.GetSiblingIndex();
                if (siblingIndex < rectTransform.parent.childCount - 1)
                {
                    Transform nextSibling =  rectTransform.parent.GetChild( siblingIndex + 1 );
                    if ( nextSibling != null)
                    {
                        Stimuli stimuli = nextSibling.gameObject.GetComponent<Stimuli>();
                        if ( stimuli != null )
                        {
                            stimuli.UE_Play( stimuliAnimation.id );
                        }
                    }
                }
            }
            stimuliAnimation.playing = false;
            stimuliAnimation.onComplete.Invoke();
            // A null id also passes this check, but UE_Play ignores it.
            if ( stimuliAnimation.nextAnimationId != string.Empty )
            {
                UE_Play( stimuliAnimation.nextAnimationId );
            }

            // Runs after the chained Play, so this animation's final pose at progression 1 is the
            // last one written this frame.
            stimuliAnimation.stimuliData.Step( this, 1f );
        }
        // Zeroed in both branches, so a looping local-progress animation restarts from 0.
        stimuliAnimation.progress = 0f;
    }

    /// <summary>
    /// Runs from OnRenderObject, after LateUpdate. It clears each progressed flag and wraps shared
    /// progress that reached its duration back to 0 for the next cycle.
    /// </summary>
    void HandleProgressionStates()
    {
        if (_stimuliAnimations == null)
        {
            return;
        }
        
        for (int i = 0; i < _stimuliAnimations.Length; i++)
        {
            StimuliAnimation stimuliAnimation = _stimuliAnimations[i];

            if ( stimuliAnimation.stimuliData == null )
            {
                continue;
            }
            
            if ( stimuliAnimation.stimuliData.progressed )
            {
                stimuliAnimation.stimuliData.progressed = false;
                if ( stimuliAnimation.stimuliData.progress >= stimuliAnimation.stimuliData.duration )
                {
                    stimuliAnimation.stimuliData.progress = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Snapshots are taken on Awake and written back by RevertComponentData. eulerAngles is read
    /// and restored in world space.
    /// </summary>
    class RectTransformData
    {
        internal Vector3 scale;
        internal Vector2 sizeDelta;
        internal Vector3 anchoredPosition3D;
        internal Vector3 eulerAngles;

        public RectTransformData(RectTransform rectTransform)
        {
            scale = rectTransform.localScale;
            sizeDelta = rectTransform.sizeDelta;
            anchoredPosition3D = rectTransform.anchoredPosition3D;
            eulerAngles = rectTransform.eulerAngles;
        }

        internal void ApplyTo(RectTransform rectTransform)
        {
            rectTransform.localScale = scale;
            rectTransform.sizeDelta = sizeDelta;
            rectTransform.anchoredPosition3D = anchoredPosition3D;
            rectTransform.eulerAngles = eulerAngles;
        }
    }

    class CanvasGroupData
    {
        internal float alpha;

        public CanvasGroupData(CanvasGroup canvasGroup)
        {
            alpha = canvasGroup.alpha;
        }

        internal void ApplyTo(CanvasGroup canvasGroup)
        {
            canvasGroup.alpha = alpha;
        }
    }
    
    class GraphicData
    {
        internal Color color;

        public GraphicData(Graphic graphic)
        {
            color = graphic.color;
        }

        internal void ApplyTo(Graphic graphic)
        {
            graphic.color = color;
        }
    }

    [Serializable]
    class StimuliAnimation
    {
        [SerializeField]
        internal StimuliData stimuliData;
        [SerializeField]
        internal string id;
        [SerializeField]
        internal string nextAnimationId;

        [SerializeField]
        internal bool resetProgressOnPlay;
        [SerializeField]
        internal bool useLocalProgress;
        [SerializeField]
        internal bool setRandomLocalProgress;
        /// <summary>
        /// Local elapsed time in seconds, used only when useLocalProgress is set.
        /// </summary>
        internal float progress;
        
        // prevent multi playing in single frame
        internal bool playedThisFrame;
        /// <summary>
        /// Runtime only. Pause, PauseAll and a non-looping completion clear it.
        /// </summary>
        internal bool playing;

        [SerializeField]
        internal bool playOnAwake;
        [SerializeField]
        internal bool playOnEnable;
        [SerializeField]
        internal bool playOnEnableIfFirstSibling;

        [SerializeField]
        internal bool pauseAllOnPlay;
        [SerializeField]
        internal bool playNextSiblingOnComplete;

        /// <summary>
        /// onPlay fires after the first step of each Play. onComplete fires when a non-looping run
        /// finishes, and onLoopEnd fires each time a looping run reaches its duration.
        /// </summary>
        [SerializeField]
        internal UnityEvent onPlay;
        [SerializeField]
        internal UnityEvent onComplete;
        [SerializeField]
        internal UnityEvent onLoopEnd;
    }
}
