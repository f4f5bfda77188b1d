/*
 * Plays back a recorded race as an outlined, non-colliding replica. Create builds a GameObject and
 * asks SaveLoadManager for the archive. When it arrives, the gizmo bytes are built into voxels
 * under this transform on the Unity thread, and a coroutine seats a randomly chosen, randomly
 * skinned avatar at the steering wheel block. StartRace resets playback, and Update then
 * interpolates between the two samples around the elapsed real time, firing the completion
 * callback once. Movement needs both StartRace and a loaded archive; Update checks both each
 * frame, so either can come first.
 */
using System;
using System.Collections;
using u;
using UnityEngine;

public class RacingGhost : MonoBehaviour
{
    private RacingGhostArchive _archive;
    private int _ghostRecordIndex;
    private float _raceStartTime;
    private bool _isRaceInProgress;
    private bool _isPlaybackComplete;
    private Action<RacingGhost> _onPlaybackComplete;
    private RacingGhostSample _sample0;
    private RacingGhostSample _sample1;
    private SteeringWheel _steeringWheelBlock;
    
    /// <summary>
    /// Returns before the archive is loaded, so the ghost has no body or samples until
    /// onGhostArchiveDownloaded runs.
    /// </summary>
    public static RacingGhost Create(int ugid, string fileName, Action<RacingGhost> onPlaybackComplete)
    {
        var go = new GameObject { name = $"ghost-{ugid}" };
        var instance = go.AddComponent<RacingGhost>();
        instance.Load(fileName);
        instance._onPlaybackComplete = onPlaybackComplete;
        return instance;
    }

    /// <summary>
    /// raceStartTime is compared with Time.realtimeSinceStartup in Update, so it must come from
    /// that clock. Clearing both samples makes the next Update start again from the first sample,
    /// so calling this again replays the ghost.
    /// </summary>
    public void StartRace(float raceStartTime)
    {
        _raceStartTime = raceStartTime;
        _isRaceInProgress = true;
        _isPlaybackComplete = false;
        _ghostRecordIndex = 0;
        _sample0 = null;
        _sample1 = null;
    }

    private void Load(string filename)
    {
        SingleMonoBehaviour<SaveLoadManager>.instance.LoadRacingGhostArchive(filename, onGhostArchiveDownloaded);
    }

    /// <summary>
    /// Unity object work is deferred to the Unity thread through SyncContext. With a null archive
    /// nothing is built; with an archive but no gizmo bytes, Update still moves the empty transform
    /// along the samples.
    /// </summary>
    private void onGhostArchiveDownloaded(RacingGhostArchive archive)
    {
        _archive = archive;
        SyncContext.RunOnUnityThread(() =>
        {
            if (_archive != null && _archive.SerializedGizmoBytes != null)
            {
                LoadGhostGizmoFromBytes(_archive.SerializedGizmoBytes);
                StartCoroutine(LoadCrashTestDummy());
            }
        });
    }

    /// <summary>
    /// The voxels must exist under this transform before they can be aligned and scaled. Colliders
    /// are disabled so the replica does not collide with anything.
    /// </summary>
    private void LoadGhostGizmoFromBytes(byte[] bytes)
    {
        if (gameObject == null)
            return;
        GameArchive.LoadGameDataFromVoxelsOntoTransform(bytes, transform, 4294967294ul, null);
        var voxelDatas = transform.GetComponentsInChildren<VoxelData>();
        Gizmo.AlignGizmoToSteeringWheel(voxelDatas);
        Gizmo.ScaleGizmoAndCalculateExtents(voxelDatas, 0.5f);

        DisableColliders(transform);
        LowerWheels(transform);

        gameObject.SetOutline(2, Color.cyan);

        // Puts the ghost at the first recorded pose before the race starts instead of leaving it
        // at the origin.
        if (_archive.Samples.Count > 0)
        {
            transform.position = _archive.Samples[0].Position;
            transform.rotation = _archive.Samples[0].Rotation;
        }
        
        // Keeps the first SteeringWheel found. If there is none, the field stays null and
        // LoadCrashTestDummy exits without adding an avatar.
        for (int i = 0; i < voxelDatas.Length; i++)
        {
            _steeringWheelBlock = voxelDatas[i] as SteeringWheel;
            if (_steeringWheelBlock != null)
                break;
        }
    }
    
    private IEnumerator LoadCrashTestDummy()
    {
        if (_steeringWheelBlock == null)
            yield break;
        
        // Male or female prefab with equal chance.
        var prefab = UnityEngine.Random.value > 0.5f 
            ? SingleMonoBehaviour<PrefabLoader>.instance.crashTestDummyFemale.gameObject 
            : SingleMonoBehaviour<PrefabLoader>.instance.crashTestDummyMale.gameObject;
        
        var avatar = Instantiate(prefab, Vector3.zero, Quaternion.identity).GetComponent<PlayerAvatar>();
        avatar.gameObject.SetActive(true);
        // Parented with worldPositionStays false, so the following offset and scale are in the
        // steering wheel's local space.
        avatar.transform.SetParent(_steeringWheelBlock.transform, false);
        avatar.transform.localPosition += new Vector3(0, -1, 0f);
        avatar.transform.localScale = new Vector3(2,2,2);
        
        // Apply random skin
        yield return null;
        AvatarCustomizationController.TouchPresets();
		var presets = AvatarCustomizationController.presetsByteData;
		// Random.value times the preset count, truncated, picks the index; e.g. with 4 presets a
		// value of 0.6 gives 2.4, so index 2.
		var preset = presets[(int)(UnityEngine.Random.value * presets.Length)];
        avatar.appearance = preset;
        avatar.UpdateAvatarItems();
        var playerTeamColor = AvatarOutfitData.GetTorsoTeamColor(preset);
        // Waits for the texture atlasing coroutine to finish before the animator is switched to
        // driving.
        yield return StartCoroutine(avatar.GetComponentInChildren<AtlasAvatarTextures>().AtlasSkinMeshTextures(playerTeamColor, avatar));
     
        // Drive
        Animator animator = avatar.transform.Find("Avatar_Mesh")?
            .Find("Avatar_Animator")?.gameObject.GetComponent<Animator>();
        animator.SetBool(Animator.StringToHash("driveGizmo"), true);
    }

    // Crude hack to make wheels poke through chassis
    private void LowerWheels(Transform t)
    {
        // Moves each WheelVoxel 0.5 units down in its parent's local space.
        var wheels = t.GetComponentsInChildren<WheelVoxel>();
        for (int i = 0; i < wheels.Length; i++)
        {
            var wheelVoxelTransform = wheels[i].transform;
            var collider = wheelVoxelTransform.GetComponent<Collider>();
            wheelVoxelTransform.localPosition -= new Vector3(0, 0.5f, 0);
        }
    }

    private void DisableColliders(Transform t)
    {
        var colliders = t.GetComponentsInChildren<Collider>();
        foreach (var collider in colliders)
        {
            collider.enabled = false;
        }
    }

    /// <summary>
    /// Does nothing until StartRace has run and an archive with at least one sample is loaded.
    /// </summary>
    private void Update()
    {
        if (_isRaceInProgress)
        {
            // Real seconds since StartRace, unaffected by Time.timeScale.
            float timePassed = Time.realtimeSinceStartup - _raceStartTime;
            if (_archive != null && _archive.Samples.Count > 0)
            {
                // On the first frame after StartRace, both ends of the interval are set to the
                // current sample.
                if (_sample1 == null)
                {
                    _sample1 = _archive.Samples[_ghostRecordIndex];
                    _sample0 = _sample1;
                }
                
                // Advances past every sample whose timestamp has already passed, possibly several
                // in one frame, but never beyond the last one; _sample0 becomes the sample just
                // before _sample1.
                while (_sample1.TimeStamp < timePassed && _ghostRecordIndex < _archive.Samples.Count - 1)
                {
                    _ghostRecordIndex++;
                    _sample1 = _archive.Samples[_ghostRecordIndex];
                    _sample0 = _ghostRecordIndex > 0 ? _archive.Samples[_ghostRecordIndex - 1] : _sample1;
                }

                float samplePeriod = _sample1.TimeStamp - _sample0.TimeStamp;
                // Example: _sample0 at 1.0 s, _sample1 at 1.5 s and timePassed 1.2 give period 0.5
                // and progress 1 - 0.3/0.5 = 0.4. A zero period, as when both ends are the same
                // sample, gives 0.
                float progress = samplePeriod <= 0 ? 0 : 1 - (_sample1.TimeStamp - timePassed) / samplePeriod;
                // Before the first timestamp progress is negative and clamps to 0. Past the last
                // timestamp it clamps to 1, so the ghost holds its final pose.
                progress = Mathf.Clamp01(progress);
                
                transform.position = Vector3.Lerp(_sample0.Position, _sample1.Position, progress);
                transform.rotation = Quaternion.Lerp(_sample0.Rotation, _sample1.Rotation, progress);

                // Fires once per StartRace, as soon as the index reaches the last sample. That is
                // when the final interval begins, not when the final pose is reached. With a
                // single sample it fires on the first frame.
                if (!_isPlaybackComplete && _ghostRecordIndex >= _archive.Samples.Count - 1)
                {
                    _isPlaybackComplete = true;
                    _onPlaybackComplete?.Invoke(this);
                }
            }
        }
    }
}
