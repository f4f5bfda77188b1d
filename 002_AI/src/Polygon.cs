/*
 * Holds the settings for a regular polygon or arc, and derives from them the arc fraction, the
 * degrees per side and how many sides the arc spans.
 */
using UnityEngine;


public class Polygon : MonoBehaviour
{
    [Range( 0, 100 )]
    public float arcPercent = 100;
    [Range( 0, 360 )]
    public float startAngle = 270;
    [Range( 0, 100 )]
    public float radiusPercent = 50;
    [Range( 3, 720 )]
    public int sides = 100;
    public bool isRing;

    public RectTransform rectTransform
    {
        get { return (RectTransform)transform; }
    }

    public float arc
    {
        get { return arcPercent / 100; }
    }

    public float cornerAngle
    {
        get { return 360f / sides; }
    }

    public float degreesPerSide
    {
        get { return cornerAngle; }
    }

    public int segments
    {
        get
        {
            // Rounds up, so 3 sides with arcPercent 50 gives ceil(1.5) = 2 segments.
            return Mathf.CeilToInt( sides * arc );
        }
    }
}
