/*
 * Stores the mobile camera's gesture thresholds, limits and scales in PlayerPrefs, with each value
 * falling back to a built-in default when its key has never been written. Every getter reads
 * PlayerPrefs on each access and keeps no cache, so a value written through a setter shows up on
 * the next read. ResetBuildTewaks deletes all sixteen keys, which makes every getter return its
 * default again. The setters do not call PlayerPrefs.Save, so writes reach disk on Unity's own
 * save timing.
 */
using UnityEngine;

public static class MobileCameraTweakables
{
    /// <summary>
    /// Fallback values returned when a key is absent; nothing in this class writes to them, so
    /// stored values never change these defaults.
    /// </summary>
    private static float TwistThresholdDefault = 2f;
    private static float PinchThresholdDefault = .03f;
    private static float SelfiePinchThresholdDefault = .004f;
    private static float VerticalDotThresholdDefault = .74f;
    private static float DragDeltaThresholdDefault = 240f;
    private static float DragTravelThresholdDefault = 50f;
    private static float MinRotationDefault = -40f;
    private static float MaxRotationDefault = 88f;
    private static float ZoomMinDefault = 10f;
    private static float ZoomMaxDefault = 100f;
    private static float RotateScaleDefault = 1.2f;
    private static float PitchScaleDefault = .32f;
    private static float ZoomScaleDefault = 23f;
    private static float ScrollScaleDefault = .06f;
    private static float HorizontalDotThresholdDefault = .65f;
    private static float LockStateDelayDefault = 0f;

    /// <summary>
    /// PlayerPrefs key names; renaming one leaves the old stored value behind, and the getter falls
    /// back to its default.
    /// </summary>
    private const string minRotKey = "CamTweakMinRotationKey";
    private const string maxRotKey = "CamTweakMaxRotationKey";
    private const string minZoomKey = "CamTweakMinZoomKey";
    private const string maxZoomKey = "CamTweakMaxZoomKey";
    private const string twistThresholdKey = "CamTweakTwistThresholdKey";
    private const string pinchThresholdKey = "CamTweakPinchThresholdKey";
    private const string selfiePinchThresholdKey = "CamTweakSelfiePinchThresholdKey";
    private const string rotateScaleKey = "CamTweakRotateScaleKey";
    private const string pitchScaleKey = "CamTweakPitchScaleKey";
    private const string zoomScaleKey = "CamTweakZoomScaleKey";
    private const string scrollScaleKey = "CamTweakScrollScaleKey";
    private const string verticalDotKey = "CamTweakVerticalDotThresholdKey";
    private const string horizontalDotKey = "CamTweakHorizontalDotThresholdKey";
    private const string dragDeltaKey = "CamDragDeltaThresholdKey";
    private const string dragTravelKey = "CamDragTravelThresholdKey";
    /// <summary>
    /// Key for LockStateDelay; it is deleted by the reset like the others.
    /// </summary>
    private const string delayKey = "DelayKey";
    
    public static float MinRotation 
    { 
        // Minimum camera rotation, -40 by default; nothing here checks that it stays below
        // MaxRotation.
        get { return PlayerPrefs.GetFloat(minRotKey, MinRotationDefault); }
    }

    public static float MaxRotation
    {
        // Maximum camera rotation, 88 by default, giving a default range of 128 degrees from
        // MinRotation.
        get { return PlayerPrefs.GetFloat(maxRotKey, MaxRotationDefault); }
    }

    public static float ZoomMin
    {
        // Zoom lower bound, 10 by default; ZoomMin and ZoomMax are stored independently, so a
        // setter can invert the range.
        get { return PlayerPrefs.GetFloat(minZoomKey, ZoomMinDefault); }
    }

    public static float ZoomMax
    {
        get { return PlayerPrefs.GetFloat(maxZoomKey, ZoomMaxDefault); }
    }

    public static float TwistThreshold
    {
        get { return PlayerPrefs.GetFloat(twistThresholdKey, TwistThresholdDefault); }
    }

    public static float PinchThreshold
    {
        // Each getter is a PlayerPrefs lookup, so callers reading it every frame pay that cost on
        // each access.
        get { return PlayerPrefs.GetFloat(pinchThresholdKey, PinchThresholdDefault); }
    }

    public static float SelfiePinchThreshold
    {
        // Separate from PinchThreshold and much smaller by default (0.004 against 0.03).
        get { return PlayerPrefs.GetFloat(selfiePinchThresholdKey, SelfiePinchThresholdDefault); }
    }

    public static float RotateScale
    {
        get { return PlayerPrefs.GetFloat(rotateScaleKey, RotateScaleDefault); }
    }

    public static float PitchScale
    {
        get { return PlayerPrefs.GetFloat(pitchScaleKey, PitchScaleDefault); }
    }

    public static float ZoomScale
    {
        get { return PlayerPrefs.GetFloat(zoomScaleKey, ZoomScaleDefault); }
    }

    public static float ScrollScale
    {
        get { return PlayerPrefs.GetFloat(scrollScaleKey, ScrollScaleDefault); }
    }

    public static float VerticalDotThreshold
    {
        // The vertical and horizontal dot thresholds are stored and reset independently (defaults
        // 0.74 and 0.65).
        get { return PlayerPrefs.GetFloat(verticalDotKey, VerticalDotThresholdDefault); }
    }

    public static float HorizontalDotThreshold
    {
        get { return PlayerPrefs.GetFloat(horizontalDotKey, HorizontalDotThresholdDefault); }
    }

    public static float DragDeltaThreshold
    {
        // Default 240 for the drag delta, kept apart from the travel threshold (default 50).
        get { return PlayerPrefs.GetFloat(dragDeltaKey, DragDeltaThresholdDefault); }
    }

    public static float DragTravelThreshold
    {
        get { return PlayerPrefs.GetFloat(dragTravelKey, DragTravelThresholdDefault); }
    }

    public static float LockStateDelay
    {
        // Defaults to 0 when no delay has been stored.
        get { return PlayerPrefs.GetFloat(delayKey, LockStateDelayDefault); }
    }

    /// <summary>
    /// Setters write the value as given, with no clamping against the other limits.
    /// </summary>
    public static void SetMinRotation(float val)
    {
        PlayerPrefs.SetFloat(minRotKey, val);
    }

    public static void SetMaxRotation(float val)
    {
        PlayerPrefs.SetFloat(maxRotKey, val);
    }

    public static void SetZoomMin(float val)
    {
        PlayerPrefs.SetFloat(minZoomKey, val);
    }

    public static void SetZoomMax(float val)
    {
        PlayerPrefs.SetFloat(maxZoomKey, val);
    }

    public static void SetTwistThreshold(float val)
    {
        PlayerPrefs.SetFloat(twistThresholdKey, val);
    }

    public static void SetPinchThreshold(float val)
    {
        PlayerPrefs.SetFloat(pinchThresholdKey, val);
    }

    public static void SetSelfiePinchThreshold(float val)
    {
        PlayerPrefs.SetFloat(selfiePinchThresholdKey, val);
    }

    public static void SetRotateScale(float val)
    {
        PlayerPrefs.SetFloat(rotateScaleKey, val);
    }

    public static void SetPitchScale(float val)
    {
        PlayerPrefs.SetFloat(pitchScaleKey, val);
    }

    public static void SetZoomScale(float val)
    {
        PlayerPrefs.SetFloat(zoomScaleKey, val);
    }

    public static void SetScrollScale(float val)
    {
        PlayerPrefs.SetFloat(scrollScaleKey, val);
    }

    public static void SetVerticalDotThreshold(float val)
    {
        PlayerPrefs.SetFloat(verticalDotKey, val);
    }

    public static void SetHorizontalDotThreshold(float val)
    {
        PlayerPrefs.SetFloat(horizontalDotKey, val);
    }

    public static void SetDragDeltaThreshold(float val)
    {
        PlayerPrefs.SetFloat(dragDeltaKey, val);
    }

    public static void SetDragTravelThreshold(float val)
    {
        PlayerPrefs.SetFloat(dragTravelKey, val);
    }

    public static void SetLockStateDelay(float val)
    {
        PlayerPrefs.SetFloat(delayKey, val);
    }

    /// <summary>
    /// Removes exactly the sixteen keys the getters read, one per setting, so a key added later
    /// must also be added here or it will survive a reset.
    /// </summary>
    public static void ResetBuildTewaks()
    {
        PlayerPrefs.DeleteKey(minRotKey);
        PlayerPrefs.DeleteKey(maxRotKey);
        PlayerPrefs.DeleteKey(minZoomKey);
        PlayerPrefs.DeleteKey(maxZoomKey);
        PlayerPrefs.DeleteKey(twistThresholdKey);
        PlayerPrefs.DeleteKey(pinchThresholdKey);
        PlayerPrefs.DeleteKey(selfiePinchThresholdKey);
        PlayerPrefs.DeleteKey(rotateScaleKey);
        PlayerPrefs.DeleteKey(pitchScaleKey);
        PlayerPrefs.DeleteKey(zoomScaleKey);
        PlayerPrefs.DeleteKey(scrollScaleKey);
        PlayerPrefs.DeleteKey(verticalDotKey);
        PlayerPrefs.DeleteKey(horizontalDotKey);
        PlayerPrefs.DeleteKey(dragDeltaKey);
        PlayerPrefs.DeleteKey(dragTravelKey);
        PlayerPrefs.DeleteKey(delayKey);
    }
}
