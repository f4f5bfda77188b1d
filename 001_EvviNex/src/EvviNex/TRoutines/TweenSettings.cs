/*
 * Pairs a tween's Time with a Curve as one serializable value.
 */
namespace EvviNex.TRoutines
{
    [System.Serializable]
    public struct TweenSettings
    {
        public float Time;
        public Curve Curve;
        /// <summary>
        /// Omitting inCurve gives Curve.Linear.
        /// </summary>
        public TweenSettings(float inTime, Curve inCurve = Curve.Linear)
        {
            Time = inTime;
            this.Curve = inCurve;
        }
    }
}
