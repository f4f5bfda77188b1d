using System.Collections;
using System.Collections.Generic;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Serialization;

public class ScreenResolutionManager : SingleMonoBehaviour<ScreenResolutionManager>
{
    public static List<Resolution> resolutions;
    private static HashSet<string> resolutionHash;
    
    // Set resolutions based on max graphics settings
    // keep same aspect ratio across settings
    private static Vector2Int nativeResolution;
    internal static Vector2Int renderResolution;

    private static int isNotchDevice = -1;
    

    enum AspectRatio
    {
        TwoFive = 0,
        Two = 1,
        OneSeven = 2,
        OneSix = 3,
        OneFive = 4,
        Other = 5
    }

    // Index order is AspectRatio order
    private static Vector2Int[] highResMap = new Vector2Int[]
    {
        new(2224, 1080),
        new(2160, 1080),
        new(1920, 1080),
        new(1728, 1080),
        new(1616, 1080),
        new(1440, 1080)
    };
    
    private static Vector2Int[] mediumResMap = new Vector2Int[]
    {
        new(1480, 720),
        new(1440, 720),
        new(1280, 720),
        new(1152, 720),
        new(1080, 720),
        new(960, 720)
    };
    
    private static Vector2Int[] lowResMap = new Vector2Int[]
    {
        new(1110, 540),
        new(960, 480),
        new(852, 480),
        new(768, 480),
        new(720, 480),
        new(640, 480)
    };

    private void Start()
    {
        
    }

    /// <summary>
    /// Run once per  script to initialize data structures with static data such as monitor resolutions.
    /// </summary>
    private static void initStaticVars()
    {
        // Runs only once: later calls return early after both collections exist.
        if (resolutions != null && resolutionHash != null) return;
        resolutionHash = new HashSet<string>();
        resolutions = new List<Resolution>();
        foreach (var res in Screen.resolutions)
        {
            var v = res.width + "x" + res.height;
            // Screen.resolutions can list the same width and height more than once, such as at
            // different refresh rates; only the first entry for each size is kept.
            if (resolutionHash.Contains(v)) continue;
            resolutionHash.Add(v);
            resolutions.Add(res);
        }
    }

    public static void SetResolution(Resolution resolution)
    {
        SettingsManager.resolution = resolution;
        // The new choice is stored in settings before the coroutine runs.
        TRoutine.Start(UpdateResolution(), true);
    }

    /// <summary>
    /// Use aspect ratio to select resolution. Will not select a resolution larger than native resolution
    /// </summary>
    /// <param name="level"> 0: low, 1: medium, 2: high </param>
    private static Vector2Int GetResolution(int level, AspectRatio ratio)
    {
        // The level picks the table and the aspect ratio picks the row, so each table must keep
        // one entry per AspectRatio value in enum order. Any level other than 0 or 1 falls to the
        // high table.
        var _maxRes = level switch 
        {
            1 => mediumResMap[(int)ratio],
            0 => lowResMap[(int)ratio],
            _ => highResMap[(int)ratio]
        };

        // If the native size is not larger on both axes, the whole native size is used instead, so
        // the result never exceeds the display and keeps its shape. Example: native 1920x1080 with
        // high OneSeven (1920x1080) returns native; with medium (1280x720) the table value is
        // kept.
        if (nativeResolution.x <= _maxRes.x || nativeResolution.y <= _maxRes.y) _maxRes = nativeResolution;
        return _maxRes;
    }

    /// <summary>
    /// Call in an awake or start of a gameobject that's going to be the first thing in the scene, preferably before any other initialization 
    /// </summary>
    public static void CacheNativeResolution()
    {
        // Must run before the first UpdateResolution, while Screen still reports the display's own
        // size rather than a size set here.
        nativeResolution = new Vector2Int(Screen.width, Screen.height);
    }

    public static IEnumerator UpdateResolution()
    {
        // Waits one frame before reading quality and applying the resolution.
        yield return null;
        
        // Get Aspect Ratio
        var w = nativeResolution.x;
        var h = nativeResolution.y;
        // The ratio comes from the cached native size, not the current screen size, so it stays
        // the same after earlier downscaling. If CacheNativeResolution was never called, h is zero
        // and the float division gives infinity, which lands in TwoFive.
        float aspectRatio = (float)w / h;

        var setting = QualityManager.quality;
        
        int width;
        int height;
        bool fullScreen = true;
        DeluxeTonemapper dt;
            
        AspectRatio ratio;
        // Thresholds are checked from widest down, so each branch is the lower bound of its band.
        // Example: 2400x1080 gives 2.22, which is TwoFive; 1920x1080 gives 1.78, which is
        // OneSeven; 1024x768 gives 1.33, which is Other.
        if (aspectRatio >= 2.05f) ratio = AspectRatio.TwoFive;
        else if (aspectRatio >= 2f) ratio = AspectRatio.Two;
        else if (aspectRatio >= 1.7f) ratio = AspectRatio.OneSeven;
        else if (aspectRatio >= 1.6f) ratio = AspectRatio.OneSix;
        else if (aspectRatio >= 1.5f) ratio = AspectRatio.OneFive;
        else ratio = AspectRatio.Other;  
        
        // Normal Resolution Setting - UI, Aspect Ratio correction
        int resolutionLevel = setting switch
        {
            QualitySetting.Unspecified => 0,
            QualitySetting.Low or QualitySetting.Medium => 1,
            QualitySetting.High => 2,
            QualitySetting.Fancy => 2,
            _ => 0
        };
        // The screen (UI) size and the render size use separate level mappings, so LOW gets a
        // medium screen with a low render size, and HIGH gets a high screen with a medium render
        // size.
        var resolution = GetResolution(resolutionLevel, ratio);
        
        // Render Resolution Setting - Render Res, Reflections
        int renderResolutionLevel = setting switch
        {
            QualitySetting.Unspecified or QualitySetting.Low => 0,
            QualitySetting.Medium or QualitySetting.High => 1,
            QualitySetting.Fancy => 2,
            _ => 0
        };
        renderResolution = GetResolution(renderResolutionLevel, ratio);
        
        width = resolution.x;
        height = resolution.y;
        
        // Always requests fullscreen at a refresh rate of 60.
        Screen.SetResolution(width, height, fullScreen, 60);
        
        // Shader settings
        dt = SingleMonoBehaviour<DeluxeTonemapper>.instance;
        // The tonemapper may be absent in a scene; in that case its setup is skipped. It is turned
        // off only for OFF quality.
        if (dt){ 
            if (setting == QualitySetting.Unspecified)
            {
                dt.enabled = false;
            }
            else
            {
                dt.enabled = true;
                dt.SetupDefaultRT();
            }
        }

        // Wait for ultimate reflections material instance to be created
        yield return null;
        
        // The viewport setup needs the canvas manager instance to exist, so this waits for it to
        // initialize first.
        yield return SingleMonoBehaviour<WidescreenCanvasManager>.WaitForInstanceToInitialize();
        
        SingleMonoBehaviour<WidescreenCanvasManager>.instance.SetupViewportBasedOnAspectRatio();
    }

    private static bool IsIPhoneWithNotch()
    {
        return false;
    }    
}
