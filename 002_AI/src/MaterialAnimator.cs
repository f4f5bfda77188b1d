/*
 * Animates one colour property of a material by sampling a gradient over a set duration, advancing
 * each frame by Time.deltaTime and looping or stopping at the end. All state lives in the
 * serialized Data block: Awake sets playing from playOnAwake, Update steps only while playing, and
 * editor buttons and UnityEvent hooks switch playback.
 */
using UnityEngine;
using Sirenix.OdinInspector;

internal class MaterialAnimator : MonoBehaviour
{
    [SerializeField] Data _data;

    public Material GetAnimatedMaterial()
        => _data?.material;

    private void Update()
    {
        if (!_data.playing)
        {
            return;
        }

        StepAnimation();
    }

    private void Awake()
    {
        _data.playing = _data.playOnAwake;
    }

    private void StepAnimation()
    {
        // Sampling happens before progress advances, and progress resets once it reaches duration,
        // so the gradient is read from 0 up to but not at 1; with duration 2 and progress 0.5 it
        // reads 0.25.
        float ratio = _data.progress / _data.duration;
        StepColor(ratio);

        _data.progress += Time.deltaTime;

        if (_data.progress >= _data.duration)
        {
            _data.progress = 0f;
            _data.playing = _data.loop;
        }
    }

    private void StepColor(float ratio)
    {
        var resultingColor = _data.colorOverAnimation.Evaluate(ratio);
        _data.material.SetColor(_data.colorProperty, resultingColor);
    }

    [System.Serializable]
    class Data
    {
        [SerializeField] internal bool playOnAwake = false;
        internal bool playing = false;
        [SerializeField] internal bool loop = false;

        [SerializeField] internal float duration;
        internal float progress;

        [SerializeField] internal Material material;
        [SerializeField] internal string colorProperty;
        [SerializeField] internal Gradient colorOverAnimation;
        [SerializeField] internal Color stoppedColor;
    }

    [Button("Play In Editor", ButtonSizes.Large)] internal void Play() { _data.playing = true; }
    [Button("Pause In Editor", ButtonSizes.Large)] internal void Pause() { _data.playing = false; }
    /// <summary>
    /// Progress is left as it was, so a later Play resumes mid-animation.
    /// </summary>
    [Button("Stop In Editor", ButtonSizes.Large)] internal void Stop()
    {
        _data.playing = false;
        _data.material.SetColor(_data.colorProperty, _data.stoppedColor);
    }

    // Hook for UnityEvents
    public void UE_Play() => Play();
    public void UE_Pause() => Pause();
    public void UE_Stop() => Stop();
}
