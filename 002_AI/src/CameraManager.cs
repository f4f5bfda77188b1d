/*
 * Moves the main camera in each LateUpdate. Unless a manual update, the free camera or selfie mode
 * is on, it sits behind or inside the local player's character; in selfie mode it faces that
 * character's head instead. Queued shakes are then added on top. After every move it refreshes the
 * static pose cache (cameraC, cameraZ, Data.targetLookAtPosition), which the static visibility and
 * audio-range checks read without an instance. SetConstructionCamera switches build views, and
 * SetFreeCamera remembers which view to return to.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// The main camera rig: follows the local player (third/first person), free/dev camera, construction
/// (birds-eye/first-person build) camera, selfie mode and shakes. Statics cache the cameras and pose.
/// </summary>
public class CameraManager : SingleMonoBehaviour<CameraManager>
{
    public enum CameraType { thirdPerson, firstPerson, free }

    public static class Data
    {
        public static Vector3 targetLookAtPosition;
        /// <summary>
        /// With the 62° pitch used by SetInitBuildPos, this start point sees the ground at about
        /// (0, 0, -42.6), since 14 / sin 62° ≈ 15.9 units along the view.
        /// </summary>
        public static Vector3 targetBuildPosition = new Vector3(0f, 14f, -50f);
    }

    /// <summary>
    /// Static so other code can reach the camera without the instance; Awake fills it from _camera
    /// or, failing that, this object's own Camera component.
    /// </summary>
    public static new Camera camera;
    public static Camera uiCamera;
    /// <summary>
    /// Position and forward as of the last UpdatePose; IsInView and IsInAudioRange compare against
    /// these rather than the live transform.
    /// </summary>
    public static float3 cameraC;
    public static float3 cameraZ = new float3(0, 0, 1);
    public static bool IsManualCameraUpdate;

    [SerializeField] private Camera _camera;
    [SerializeField] private Camera _uiCamera;
    [SerializeField] private Vector3 thirdPersonOffset = new Vector3(0f, 3f, -8f);
    [SerializeField] private Vector3 firstPersonOffset = new Vector3(0f, 1.6f, 0f);
    [SerializeField] private float buildCameraHeight = 14f;

    public Transform targetCameraTransform;
    public Vector3 offsetOffset;
    public Vector3 adminRotationOffset;
    public float fOVOffset;
    public float zoom = 1f;
    public bool showingChat;
    public bool isDevCamera;
    public bool cameraTooCloseToPlayer;
    public bool isVRMode;

    private CameraType cameraType = CameraType.thirdPerson;
    private CameraType typeBeforeFree = CameraType.thirdPerson;
    private BuildModeToggle.BuildMode buildMode = BuildModeToggle.BuildMode.BirdsEye;
    private bool selfieMode, selfieThirdPerson;
    private float selfieZoom = 0.5f;
    /// <summary>
    /// Holds each CameraShakeData instance at most once; ApplyShakes drops an entry when its
    /// progress reaches 1.
    /// </summary>
    private readonly List<CameraShakeData> shakes = new List<CameraShakeData>();
    private readonly List<UIShakable> uiShakables = new List<UIShakable>();

    public static bool isFree => instance != null && instance.cameraType == CameraType.free;
    public static bool isFirstPerson => instance != null && instance.cameraType == CameraType.firstPerson;
    public static bool isThirdPerson => instance == null || instance.cameraType == CameraType.thirdPerson;
    public static bool isVR => instance != null && instance.isVRMode;
    public static bool isVROrFirstPerson => isVR || isFirstPerson;
    public static bool isGizmoRace => PlayerCharacter.localInstance != null && PlayerCharacter.localInstance.isDriving && ScoreManager.isRace;

    public Vector3 InitBuildPos => Data.targetBuildPosition;

    protected override void Awake()
    {
        base.Awake();
        camera = _camera != null ? _camera : GetComponent<Camera>();
        if (_uiCamera != null) uiCamera = _uiCamera;
        if (targetCameraTransform == null) targetCameraTransform = transform;
        UpdatePose();
    }

    /// <summary>Caches the pose; while looking down, the build look-at point is where the view meets the ground.</summary>
    private void UpdatePose()
    {
        cameraC = transform.position;
        cameraZ = transform.forward;
        var f = transform.forward;
        // Intersects the view with the ground plane y = 0: at height 14 with forward.y = -0.5, the
        // distance is -14 / -0.5 = 28 units along forward. Looking level or upward would divide by
        // near zero or point away from the ground, so the previous look-at point is kept.
        if (f.y < -0.01f)
            Data.targetLookAtPosition = transform.position + f * (-transform.position.y / f.y);
    }

    private void LateUpdate()
    {
        if (!IsManualCameraUpdate && !isFree && !selfieMode) {
            var pc = PlayerCharacter.localInstance;
            // Following happens only in the destruction state or in first person; otherwise the
            // transform stays where other code put it.
            if (pc != null && pc.tr != null && (GameStateManager.isStateDestruction || cameraType == CameraType.firstPerson)) {
                var rot = pc.tr.rotation * Quaternion.Euler(adminRotationOffset);
                // Example: the default third-person offset (0, 3, -8) at zoom 0.5 becomes (0, 1.5,
                // -4), which is then rotated into the player's frame.
                var offset = cameraType == CameraType.firstPerson ? firstPersonOffset : thirdPersonOffset * zoom;
                transform.SetPositionAndRotation(pc.tr.position + rot * (offset + offsetOffset), rot);
                cameraTooCloseToPlayer = cameraType != CameraType.firstPerson && (offset + offsetOffset).sqrMagnitude < 1f;
            }
        }
        else if (selfieMode && PlayerCharacter.localInstance != null)
        {
            // Selfie: the camera faces the player from the front (or looks over the shoulder), nearer when zoomed in.
            var t = PlayerCharacter.localInstance.transform;
            var dir = selfieThirdPerson ? -t.forward : t.forward;
            var head = t.position + Vector3.up * 1.5f;
            // The distance runs from 1.5 units at selfieZoom 0 to 5 units at 1; at 0.5 it is 3.25.
            transform.position = head + dir * Mathf.Lerp(1.5f, 5f, selfieZoom);
            transform.LookAt(head);
        }
        // Shakes come after positioning so the follow step does not wipe them, and UpdatePose runs
        // last so the cached pose includes the shake.
        ApplyShakes();
        UpdatePose();
    }

    private void ApplyShakes()
    {
        Vector2 hud = Vector2.zero;
        for (int i = shakes.Count - 1; i >= 0; i--) {
            var s = shakes[i];
            // Progress grows by frame time divided by duration: with duration 0.5 and a 0.1 s
            // frame it rises by 0.2. A zero or negative duration jumps straight to 1, so that
            // shake is dropped before it moves anything.
            s.progress += s.duration > 0f ? Time.deltaTime / s.duration : 1f;
            if (s.progress >= 1f) { shakes.RemoveAt(i); continue; }
            // Strength comes from the curve if one is set, otherwise it fades linearly; at
            // progress 0.2 with no curve and scale 2, k is 2 × 0.8 = 1.6.
            float k = s.scale * (s.intensityOverDuration != null ? s.intensityOverDuration.Evaluate(s.progress) : 1f - s.progress);
            transform.position += new Vector3(UnityEngine.Random.Range(s.xRange.x, s.xRange.y), UnityEngine.Random.Range(s.yRange.x, s.yRange.y), UnityEngine.Random.Range(s.zRange.x, s.zRange.y)) * k;
            hud += new Vector2(UnityEngine.Random.Range(s.hudXRange.x, s.hudXRange.y), UnityEngine.Random.Range(s.hudYRange.x, s.hudYRange.y)) * k;
        }
        foreach (var u in uiShakables) if (u != null) u.Shake(hud);
    }

    public void AddShake(CameraShakeData shake, float scale)
    {
        if (shake == null) return;
        // Writes scale and progress onto the passed object, so adding the same instance again
        // restarts it rather than stacking a second copy.
        shake.scale = scale;
        shake.progress = 0f;
        if (!shakes.Contains(shake)) shakes.Add(shake);
    }

    public void RegisterUIShakable(UIShakable s) { if (!uiShakables.Contains(s)) uiShakables.Add(s); }
    public void UnregisterUIShakable(UIShakable s) => uiShakables.Remove(s);

    public CameraType GetCurrentCameraType() => cameraType;
    public void SetCameraType(CameraType type) => cameraType = type;

    public void SetFreeCamera(bool free)
    {
        // Only a real change records typeBeforeFree, so calling with true twice does not overwrite
        // it with free.
        if (free && cameraType != CameraType.free) { typeBeforeFree = cameraType; cameraType = CameraType.free; }
        else if (!free && cameraType == CameraType.free) cameraType = typeBeforeFree;
    }

    public void ToggleDevCamera()
    {
        isDevCamera = !isDevCamera;
        SetFreeCamera(isDevCamera);
    }

    public void SetMask(int layer, bool show)
    {
        if (camera == null) return;
        if (show) camera.cullingMask |= 1 << layer;
        else camera.cullingMask &= ~(1 << layer);
    }

    public Ray ScreenPointToRay(Vector3 screenPoint) => camera != null ? camera.ScreenPointToRay(screenPoint) : new Ray(transform.position, transform.forward);

    public Ray GetBuildRay() => new Ray(transform.position, transform.forward);

    public void SetInitBuildPos()
    {
        // The 62° pitch looks steeply down; UpdatePose then moves the build look-at point to where
        // that view meets the ground.
        transform.SetPositionAndRotation(Data.targetBuildPosition, Quaternion.Euler(62f, 0f, 0f));
        UpdatePose();
    }

    public void SetBuildCameraHeight(float height)
    {
        buildCameraHeight = height;
        var p = transform.position;
        transform.position = new Vector3(p.x, height, p.z);
        UpdatePose();
    }

    public void SetConstructionCamera(BuildModeToggle.BuildMode mode, bool resetPosition = false)
    {
        buildMode = mode;
        // Any mode other than FirstPerson, including BirdsEye, maps to the third-person type.
        cameraType = mode == BuildModeToggle.BuildMode.FirstPerson ? CameraType.firstPerson : CameraType.thirdPerson;
        if (resetPosition) SetInitBuildPos();
    }

    public void ToggleFPBuildMode() =>
        SetConstructionCamera(buildMode == BuildModeToggle.BuildMode.FirstPerson ? BuildModeToggle.BuildMode.BirdsEye : BuildModeToggle.BuildMode.FirstPerson);

    public void SetSelfieMode(bool on)
    {
        // While on, LateUpdate skips the follow step; placing the camera for the selfie still
        // needs a local player.
        selfieMode = on;
    }

    public void ZoomSelfie(float value)
    {
        selfieZoom = Mathf.Clamp01(value);
        // Field of view runs from 30° at zoom 0 to 80° at 1 (55° at 0.5), plus fOVOffset.
        if (camera != null) camera.fieldOfView = Mathf.Lerp(30f, 80f, selfieZoom) + fOVOffset;
    }

    public void SelfieThirdPerson(bool thirdPerson) => selfieThirdPerson = thirdPerson;

    public void SetPosition(Vector3 position) { transform.position = position; UpdatePose(); }

    /// <summary>
    /// UpdatePose runs first because it would otherwise replace the look-at point with the ground
    /// hit; the exact target is written after it.
    /// </summary>
    public void Lookat(Vector3 target) { transform.LookAt(target); UpdatePose(); Data.targetLookAtPosition = target; }

    public static void LockMouse(bool locked)
    {
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }

    public static void UpdateObliqueFrustrum()
    {
        if (camera != null) camera.ResetProjectionMatrix();
    }

    /// <summary>In front of the camera (within a block's size behind it) and no farther than range.</summary>
    public static bool IsInView(float3 position, float range = float.MaxValue)
    {
        if (camera == null) return true;
        var v = position - cameraC;
        // The default range skips the distance test; otherwise squared lengths are compared, so
        // range 10 rejects anything past 100 squared units.
        if (range < float.MaxValue && math.lengthsq(v) > range * range) return false;
        // A point up to 2 units behind the camera plane still counts: 1 unit behind gives a dot of
        // -1 and passes, while 3 behind gives -3 and fails.
        return math.dot(v, cameraZ) > -2f;
    }

    public static bool IsInView(Vector3 position, float range = float.MaxValue) => IsInView((float3)position, range);

    /// <summary>
    /// Inclusive test against the cached camera position, so a point exactly at range is in.
    /// </summary>
    public static bool IsInAudioRange(float3 position, float range) => math.distancesq(cameraC, position) <= range * range;

    public static bool IsInAudioRange(Vector3 position, float range) => IsInAudioRange((float3)position, range);
}
