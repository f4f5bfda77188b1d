// Stand-in for the Unity engine: Camera (simple perspective/orthographic projection), Screen, SystemInfo, Cursor.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }
    public enum CursorLockMode { None, Locked, Confined }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        static Camera() { EngineHost.Resetting += () => all.Clear(); }
        public Camera() { all.Add(this); }
        internal override Object CloneObject() { var c = base.CloneObject(); all.Add((Camera)c); return c; }
        static IEnumerable<Camera> Live => all.Where(c => !c.destroyed && c.go != null && c.go.hierActive && c.enabled);
        public static Camera main => Live.FirstOrDefault(c => c.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        float? fixedAspect;
        public float aspect { get => fixedAspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => fixedAspect = value; }
        public Rect pixelRect
        {
            get { float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height; var r = rect; return new Rect(r.x * w, r.y * h, r.width * w, r.height * h); }
            set { float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height; rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public void ResetProjectionMatrix() { }
        /// <summary>
        /// Render does nothing in this stub, while Unity renders the camera into its target at
        /// once.
        /// </summary>
        public void Render() { }

        // Half extents of the view at one unit ahead (perspective) or of the whole view (orthographic).
        Vector2 Half { get { float hy = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); return new Vector2(hy * aspect, hy); } }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position); var h = Half;
            float s = orthographic ? 1f : (Mathf.Abs(l.z) < 1e-7f ? 1e-7f : l.z);
            return new Vector3(0.5f + 0.5f * l.x / (h.x * s), 0.5f + 0.5f * l.y / (h.y * s), l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var h = Half; float s = orthographic ? 1f : position.z;
            var l = new Vector3((position.x * 2 - 1) * h.x * s, (position.y * 2 - 1) * h.y * s, position.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 ViewportToScreenPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        public Ray ViewportPointToRay(Vector3 p)
        {
            var o = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(o, orthographic ? transform.forward : (o - transform.position).normalized);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    // Screen size and mode; a host or test sets them with SetResolution or the setters.
    public static class Screen
    {
        /// <summary>
        /// These setters are public here, unlike Unity, where Screen.width and height are
        /// read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = refreshRate };
        static int refreshRate = 60;
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        /// <summary>
        /// The new size takes effect at once in this stub, while Unity switches resolution only
        /// when the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
            if (preferredRefreshRate > 0) refreshRate = preferredRefreshRate;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    // Facts about this machine; deviceUniqueIdentifier is stable per machine (hash of its machine id).
    public static class SystemInfo
    {
        static string uid;
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uid != null) return uid;
                string seed = Environment.MachineName;
                foreach (var f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    try { if (System.IO.File.Exists(f)) { seed = System.IO.File.ReadAllText(f).Trim(); break; } } catch (Exception) { }
                var h = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(seed));
                return uid = Convert.ToHexString(h).ToLowerInvariant();
            }
            // This setter exists only in the stub, since Unity's deviceUniqueIdentifier is
            // read-only.
            set => uid = value;
        }
        public static string deviceName { get; set; } = Environment.MachineName;
        public static string deviceModel { get; set; } = "PC";
        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
        public static string operatingSystem { get; set; } = System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName { get; set; } = "Null Device";
        public static bool supportsInstancing => true;
        public static bool supportsComputeShaders => false;
        public static CopyTextureSupport copyTextureSupport => CopyTextureSupport.Basic | CopyTextureSupport.RTToTexture | CopyTextureSupport.TextureToRT;
        public static BatteryStatus batteryStatus { get; set; } = BatteryStatus.Unknown;
        /// <summary>
        /// Both format checks answer true for every format here, while Unity answers for the actual
        /// graphics device.
        /// </summary>
        public static bool SupportsTextureFormat(TextureFormat format) => true;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }
}
