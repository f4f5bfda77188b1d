/*
 * Picks a rendering quality tier from device memory and GPU name, applies it to Unity's quality,
 * shadow and frame-rate settings, and records hardware capability flags, all in static state.
 * Startup fills the memory tier and flags and detects a tier only when no setting is stored.
 * SetQuality is the path used once a tier is chosen. It also caps active explosions, stores the
 * choice, logs it and refreshes the viewport.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using EvviNex;
using EvviNex.TRoutines;


internal static class QualityManager
{
    internal static int antiAliasing = 4;
    internal static QualitySetting quality = QualitySetting.Unspecified;

    internal static bool supportsInstancing;
    internal static bool supportsCompute;
    internal static bool supportsGpuCopy;
    internal static bool supports565;
    internal static bool supportsRG16;
    internal static bool supportsR8;

    /// <summary>
    /// Set by Startup from system memory, so it reads as low, the default enum value, until Startup
    /// runs.
    /// </summary>
    internal static Memory memory;
    internal enum Memory : byte
    {
        low, medium, high
    }
    public static bool isLowMem => memory == Memory.low;
    public static bool isMediumMem => memory == Memory.medium;
    public static bool isHighMem => memory == Memory.high;

    //IOS
    static string[] lowMemoryIOSGPUs = new string[]
    {
        "AppleA7GPU",
        "AppleA8GPU"
    };

    /// <summary>
    /// Applies the shared settings first, then sets the explosion cap per tier. Unspecified and
    /// unknown values get the Low cap of 8.
    /// </summary>
    internal static void SetQuality(QualitySetting _quality)
    {
        SetQualityAtStartup(_quality);
        switch (_quality)
        {
            case QualitySetting.Low:
                u.MatExplosion.maxActiveExplosions = 8;
                break;
            case QualitySetting.Medium:
                u.MatExplosion.maxActiveExplosions = 14;
                break;
            case QualitySetting.High:
                u.MatExplosion.maxActiveExplosions = 18;
                break;
            case QualitySetting.Fancy:
                u.MatExplosion.maxActiveExplosions = 25;
                break;
            case QualitySetting.Admin:
                u.MatExplosion.maxActiveExplosions = 40;
                break;
            case QualitySetting.Unspecified:
            default:
                u.MatExplosion.maxActiveExplosions = 8;
                break;
        }
        // Startup reads this same field, so once it holds a tier other than Unspecified, GPU
        // detection is skipped there.
        SettingsManager.mobileQualitySettings = _quality;
        UGen.GALogEvent("QualitySet");
        UGen.GALogEvent("QualitySet" + _quality);
        SingleMonoBehaviour<WidescreenCanvasManager>.instance.SetupViewportBasedOnAspectRatio();
    }

    /// <summary>
    /// This records the tier in quality, which GetEstimatedQualitySetting returns.
    /// </summary>
    internal static void SetQualityAtStartup(QualitySetting _quality)
    {
        quality = _quality;
        // The comparisons rely on QualitySetting's declaration order, so High and above get
        // shadows.
        QualitySettings.shadows = _quality >= QualitySetting.High ? ShadowQuality.All : ShadowQuality.Disable;
        // Below Fancy the shadow resolution is left unchanged, not lowered.
        if (_quality >= QualitySetting.Fancy)
            QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
        u.LodManager.SetLodDistanceThreshold(quality);

        TRoutine.Start(ScreenResolutionManager.UpdateResolution()); 
        Application.targetFrameRate = Screen.currentResolution.refreshRate;

        QualitySettings.vSyncCount = 1;
    }

    /// <summary>
    /// SystemInfo.systemMemorySize is in megabytes, so a 3072 MB device is medium and 4096 MB is
    /// high.
    /// </summary>
    internal static void Startup()
    {
        int memory = SystemInfo.systemMemorySize;
        string GPU = SystemInfo.graphicsDeviceName;

        if (memory <= 2048)
            QualityManager.memory = Memory.low;
        else if (memory <= 3072)
            QualityManager.memory = Memory.medium;
        else
            QualityManager.memory = Memory.high;

        supportsInstancing = SystemInfo.supportsInstancing;
        supportsCompute = SystemInfo.supportsComputeShaders;

        QualitySetting setting = SettingsManager.mobileQualitySettings;

        // Detection runs only when no tier is stored; low-memory devices go straight to Low,
        // others start at Medium and may move by GPU.
        if (setting == QualitySetting.Unspecified)
        {
            // Removing spaces and the trademark marks turns a name like "Adreno (TM) 530" into
            // "Adreno530", so the model number starts right after the prefix.
            GPU = GPU.Replace(" ", "");
            GPU = GPU.Replace("(TM)", "");
            GPU = GPU.Replace("(R)", "");

            if (QualityManager.memory == Memory.low)
            {
                setting = QualitySetting.Low;
            }
            else
            {
                setting = QualitySetting.Medium;

                // Samsung / Qualcomm
                if (GPU.BeginsWith("Adreno"))
                {
                    // Substring(6) skips "Adreno"; 530 falls between 505 and 600 and gives High. A
                    // name that does not parse keeps Medium.
                    if (int.TryParse(GPU.Substring(6), out int model))
                    {
                        if (model < 320)
                            setting = QualitySetting.Low;
                        else if (model <= 505)
                            setting = QualitySetting.Medium;
                        else if (model < 600)
                            setting = QualitySetting.High;
                        else
                            setting = QualitySetting.Fancy;
                    }
                }

                else if (GPU.BeginsWith("Mali-T"))
                {
                    if (int.TryParse(GPU.Substring(6), out int model))
                    {
                        if (model <= 678)
                            setting = QualitySetting.Low;
                    }
                }
                else if (GPU.BeginsWith("Mali-G"))
                {
                    // Mali-T and Mali-G are tested before plain Mali-, which would match them too.
                    // "Mali-G72" gives 72, which is High. Once spaces are gone, "Mali-G72 MP3"
                    // becomes "Mali-G72MP3", fails to parse and stays Medium.
                    if (int.TryParse(GPU.Substring(6), out int model))
                    {
                        if (model <= 51)
                            setting = QualitySetting.Low;
                        else if (model <= 52)
                            setting = QualitySetting.Medium;
                        else if (model < 81)
                            setting = QualitySetting.High;
                        else
                            setting = QualitySetting.Fancy;
                    }
                }
                else if (GPU.BeginsWith("Mali-"))
                {
                    // Any other Mali with a purely numeric model, such as "Mali-400", becomes Low.
                    if (int.TryParse(GPU.Substring(5), out int model))
                    {
                        setting = QualitySetting.Low;
                    }
                }

                // iPhones / iPads
                else if (GPU.BeginsWith("AppleA"))
                {
                    // "Apple A9 GPU" becomes "AppleA9GPU", and Substring(6) with "GPU" removed
                    // leaves 9, which is High.
                    if (int.TryParse(GPU.Substring(6).Replace("GPU", ""), out int model))
                    {
                        if (model <= 7)
                            setting = QualitySetting.Low;
                        else if (model <= 8)
                            setting = QualitySetting.Medium;
                        else if (model <= 9)
                            setting = QualitySetting.High;
                        else
                            setting = QualitySetting.Fancy;
                    }
                }
            }
        }

        // The native resolution is cached before SetQualityAtStartup starts the resolution update
        // routine.
        ScreenResolutionManager.CacheNativeResolution();
        SetQualityAtStartup(setting);

        // Only the render-texture-to-texture bit of the copy support flags counts here.
        supportsGpuCopy = (SystemInfo.copyTextureSupport & CopyTextureSupport.RTToTexture) != 0;

        supports565 = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565) && SystemInfo.SupportsTextureFormat(TextureFormat.RGB565);
        supportsRG16 = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RG16);
        supportsR8 = SystemInfo.SupportsTextureFormat(TextureFormat.R8);
    }

    /// <summary>
    /// This returns the last applied tier, which stays Unspecified until Startup or SetQuality has
    /// run.
    /// </summary>
    internal static QualitySetting GetEstimatedQualitySetting()
    {
        return quality;
    }

    static void PrintSupport(TextureFormat fmt)
    {
    }

    static void PrintSupport(RenderTextureFormat fmt)
    {
    }
}
