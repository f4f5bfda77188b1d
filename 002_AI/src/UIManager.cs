using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scene-wide UI hub: the UI camera, HUD refresh broadcast, healthbar creation, layout rebuilds,
/// drag thresholds and the lighting used while windows are open.
/// </summary>
public class UIManager : SingleMonoBehaviour<UIManager>
{
    /// <summary>The one UI camera, shared with CameraManager.</summary>
    public static Camera uiCamera
    {
        get => CameraManager.uiCamera;
        set => CameraManager.uiCamera = value;
    }
    public static Action onRefresh;

    [SerializeField] private Camera _uiCamera;
    [SerializeField] private HealthbarBillboard healthbarPrefab;
    [SerializeField] private UILightObject windowLightObject;
    [SerializeField] private int defaultDragThreshold = 10;
    [SerializeField] private int scrollingDragThreshold = 30;

    public bool simulateVR;
    public TouchPadInputController rightTouchPadInput;
    public DaldatecSubmissionMenuController daldatecSubmission;

    protected override void Awake()
    {
        base.Awake();
        // The shared camera is replaced only when this scene assigns one; otherwise
        // CameraManager's camera stays.
        if (_uiCamera != null) uiCamera = _uiCamera;
    }

    /// <summary>Menus, seats or race progress changed: every HUD piece refreshes, then the listeners.</summary>
    public static void Refresh()
    {
        ForEachHud("Refresh");
        onRefresh?.Invoke();
    }

    /// <summary>The game context (mode, seat, outpost) changed: HUD pieces re-evaluate what they show.</summary>
    public static void RefreshForContextChange()
    {
        // The context pass runs before the ordinary refresh, so HUD pieces refresh against the new
        // context.
        ForEachHud("RefreshForContext");
        Refresh();
    }

    static void ForEachHud(string method)
    {
        // Scans every MonoBehaviour in the scene and walks its base types. Only objects deriving
        // from HUDBehaviour<> at any depth are called, and each is called once because of the
        // break.
        foreach (var hud in FindObjectsOfType<MonoBehaviour>())
            for (var t = hud.GetType(); t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HUDBehaviour<>))
                {
                    // The named method must be a non-public instance method declared on
                    // HUDBehaviour<T>; otherwise GetMethod gives null and Invoke throws.
                    t.GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(hud, null);
                    break;
                }
    }

    public static void SetOrthographic(bool orthographic)
    {
        if (uiCamera != null) uiCamera.orthographic = orthographic;
    }

    public static HealthbarBillboard CreateHealthbar(Transform target)
    {
        // Gives null before the singleton exists or when no prefab is set, so callers must handle
        // null.
        if (instance == null || instance.healthbarPrefab == null) return null;
        // The bar is parented under the UIManager and only placed at the target, not attached to
        // it.
        var bar = Instantiate(instance.healthbarPrefab, instance.transform);
        bar.transform.position = target.position;
        return bar;
    }

    public void RebuildLayoutRecursive(RectTransform root)
    {
        if (root == null) return;
        // Children are rebuilt before their parent, so nested layout groups already have their
        // sizes when the parent lays them out.
        for (int i = 0; i < root.childCount; i++)
            if (root.GetChild(i) is RectTransform child) RebuildLayoutRecursive(child);
        LayoutRebuilder.ForceRebuildLayoutImmediate(root);
    }

    public void UseDefaultDragThreshold() => SetDragThreshold(defaultDragThreshold);
    public void UseScrollingDragThreshold() => SetDragThreshold(scrollingDragThreshold);

    private static void SetDragThreshold(int pixels)
    {
        if (EventSystem.current != null) EventSystem.current.pixelDragThreshold = pixels;
    }

    public void UpdateLighting() { if (windowLightObject != null) windowLightObject.UpdateSceneLight(); }

    /// <summary>
    /// Does nothing unless UpdateLighting saved the scene light first.
    /// </summary>
    public void ResetLighting() { if (windowLightObject != null && windowLightObject.HasResetLightData) windowLightObject.ResetSceneLight(); }
}
