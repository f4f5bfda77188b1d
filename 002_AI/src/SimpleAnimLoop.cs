/*
 * Plays one of three looping LeanTween animations on its GameObject, chosen through
 * currentAnimation. Update compares that value with last frame's and, on a change, cancels every
 * tween on the object before starting the new one. Bounce and shiver loop by appending a call to
 * their own start method at the end of each sequence, while pulse loops by ping-ponging a single
 * scale tween.
 */
using UnityEngine;

public class SimpleAnimLoop : MonoBehaviour
{
    public enum AnimationType
    {
        Bounce,
        Shiver,
        Pulse
    }

    public struct TransformThings
    {
        public Vector3 position;
        public Vector3 localScale;
        public Quaternion rotation;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 anchoredPosition;
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }

    public AnimationType currentAnimation;
    private AnimationType prevAnim;
    public bool playAnimation = true;
    public float pulseSize = 1.2f;
    private TransformThings defaultState;

    // Update is called once per frame
    void Update()
    {
        // prevAnim starts at Bounce, the enum's first value, so only a change from that value
        // starts the first animation.
        if (currentAnimation != prevAnim)
        {
            StartAnimation(currentAnimation);
        }

        prevAnim = currentAnimation;
    }

    void StartBounceAnimation()
    {
        LTSeq seq = LeanTween.sequence();

        // moveY targets absolute y values: a dip to -2, a rise to 10, then a settle through -0.25
        // to 0, followed by a 0.5 s pause, for a 1.7 s cycle.
        seq.append(LeanTween.moveY(gameObject, -2, 0.1f).setEaseOutCubic());
        seq.append(LeanTween.moveY(gameObject, 10, 0.5f).setEaseOutCubic());
        seq.append(LeanTween.moveY(gameObject, -0.25f, 0.5f).setEaseInCubic());
        seq.append(LeanTween.moveY(gameObject, 0, 0.1f).setEaseInCubic());
        seq.append(0.5f);

        seq.append(StartBounceAnimation);
    }

    void StartShiverAnimation()
    {
        LTSeq seq = LeanTween.sequence();

        seq.append(LeanTween.move(gameObject, Vector3.left * 10, 1f));
        // Vector3.left * -10 is (10, 0, 0), so the object swings between x = -10 and x = 10,
        // taking one second each way.
        seq.append(LeanTween.move(gameObject, Vector3.left * -10, 1f));

        seq.append(StartShiverAnimation);
    }

    void StartPulseAnimation()
    {
        LTSeq seq = LeanTween.sequence();

        seq.append(LeanTween.scale(gameObject, new Vector3(pulseSize, pulseSize, pulseSize), 0.5f).setLoopPingPong());
    }

    private void StartAnimation(AnimationType animType)
    {
        Clean();

        switch(animType)
        {
            case AnimationType.Bounce:
            {
                StartBounceAnimation();
            }
            break;
            case AnimationType.Shiver:
            {
                StartShiverAnimation();
            }
            break;
            case AnimationType.Pulse:
            {
                StartPulseAnimation();
            }
            break;
        }
    }

    private void ToggleAnimation(bool keepPlaying)
    {
        if (keepPlaying)
        {
            LeanTween.resume(gameObject);
        }
        else
        {
            LeanTween.pause(gameObject);
        }
    }

    private void Clean()
    {
        LeanTween.cancel(gameObject);
    }

	// Start is called before the first frame update
	void Start()
    {
    }
}
