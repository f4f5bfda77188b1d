/*
 * Builds a 3D preview of a gizmo and fills its stat bars. Populate(GizmoRecord) moves the current
 * model under leavingGizmoParent, raises onDeltaOut and starts a coroutine. The coroutine
 * downloads the record's voxel data, rebuilds it under a new object, computes aggregate stats and
 * calls the stats overload. PostProcessSubject, passed to the loader as a callback, scales, places
 * and turns the model and collects propellers for Update to spin. The reveal waits for both the
 * load and the UE_LeavingComplete animation event, in either order, coordinated through
 * scaleUpQueued.
 */
using System.Collections;
using System.Collections.Generic;
using EvviNex.TRoutines;
using u;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
internal sealed class GizmoStatView : MonoBehaviour
{
    [SerializeField] private Components _components;
    [SerializeField] private Prefabs      _prefabs;
    [SerializeField] private Data           _data;
    [SerializeField] private Events       _events;

    /// <summary>
    /// Kept so OnDisable can stop a load that is still in progress.
    /// </summary>
    private TRoutine _gizmoLoadRoutine = TRoutine.Null;
    
    [System.Serializable]
    private class Components
    {
        [SerializeField] internal BuildTopBarGizmoStat durabilityStat;
        [SerializeField] internal BuildTopBarGizmoStat mightStat;
        [SerializeField] internal BuildTopBarGizmoStat accelerationStat;
        [SerializeField] internal BuildTopBarGizmoStat topSpeedStat;
        [SerializeField] internal BuildTopBarGizmoStat handlingStat;
        [SerializeField] internal BuildTopBarGizmoStat weightStat;
        [SerializeField] internal RectTransform enhancementsContainer;
        [SerializeField] internal Transform spinnableGizmoParent;
        [SerializeField] internal Transform leavingGizmoParent;

        internal GameObject cachedGizmoGameObject;
        internal List<GizmoStatViewEnhancement> enhancements = new List<GizmoStatViewEnhancement>();
        internal List<GameObject>               propellers   = new List<GameObject>();
    }

    [System.Serializable]
    private class Prefabs
    {
        [SerializeField] internal GizmoStatViewEnhancement gizmoStatViewEnhancement;
    }

    [System.Serializable]
    private class Data
    {
        internal bool scaleUpQueued;
        [SerializeField] internal float modelScale = 4f;
        [SerializeField] internal float propellerSpinRate = 100;
    }

    [System.Serializable]
    private class Events
    {
        [SerializeField] internal UnityEngine.Events.UnityEvent onDeltaOut;
    }

    /// <summary>
    /// Stops a load in progress so no model is built while the view is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (_gizmoLoadRoutine.Exists())
        {
            _gizmoLoadRoutine.Stop();
            _gizmoLoadRoutine = TRoutine.Null;
        }
    }

    internal void ShowModel(bool value)
    {
        if (_components.cachedGizmoGameObject != null)
        {
            _components.cachedGizmoGameObject.SetActive(value);
        }
    }

    private void Update()
    {
        UpdatePropellerSpin();
    }

    /// <summary>
    /// Turns each collected propeller about its own forward axis in world space by
    /// propellerSpinRate degrees per second; for example, 100 × 0.02 s gives 2 degrees in one
    /// frame.
    /// </summary>
    private void UpdatePropellerSpin()
    {
        foreach (GameObject propeller in _components.propellers)
        {
            propeller.transform.Rotate(propeller.transform.forward, _data.propellerSpinRate * Time.deltaTime, Space.World);
        }
    }

    /// <summary>
    /// Hides the spinnable parent until the new model is ready. The old model moves under
    /// leavingGizmoParent, at scale 1, so it can animate out. Clearing cachedGizmoGameObject and
    /// scaleUpQueued lets UE_LeavingComplete tell that the new model isn't built yet.
    /// </summary>
    internal void Populate(GizmoRecord gizmoRecord)
    {
        _components.spinnableGizmoParent.gameObject.SetActive(false);
        if (_components.cachedGizmoGameObject != null)
        {
            _components.leavingGizmoParent.localScale = Vector3.one;
            _components.cachedGizmoGameObject.transform.SetParent(_components.leavingGizmoParent);
        }

        _events.onDeltaOut.Invoke();

        _components.cachedGizmoGameObject   = null;
        _data.scaleUpQueued                = false;
        _gizmoLoadRoutine                  = TRoutine.Start(PopulateAsync(gizmoRecord), singular: true);
    }

    private IEnumerator PopulateAsync(GizmoRecord gizmoRecord)
    {
        // A null record or null voxel URL leaves the preview hidden and the stat bars unchanged.
        if (gizmoRecord == null || gizmoRecord.voxels == null)
        {
            yield break;
        }

        UnityWebRequest www = UnityWebRequest.Get(gizmoRecord.voxels);
        yield return www.SendWebRequest();
        // Network errors and HTTP error statuses stop the load here. Other responses pass the
        // downloaded bytes on.
        if (www.isNetworkError || www.isHttpError)
        {
            yield break;
        }

        // The root is created before loading because PostProcessSubject reads it.
        _components.cachedGizmoGameObject = new GameObject();
        GameArchive.LoadGameDataFromVoxelsOntoTransform(www.downloadHandler.data, _components.cachedGizmoGameObject.transform, 0b_11111111_11111111_11111111_11111110U, PostProcessSubject);
       
        UGen.SetLayer(_components.cachedGizmoGameObject, 5, true);
        foreach (Transform subject in _components.cachedGizmoGameObject.transform)
        {
            UGen.SetLayer(subject.gameObject, 5, true);
        }

        // Stats are computed from every VoxelData under the model, inactive ones included.
        VoxelData[] voxels = _components.cachedGizmoGameObject.GetComponentsInChildren<VoxelData>(true);
        GizmoAggregateStats stats = new GizmoAggregateStats();
        stats.CalculateFromVoxels(voxels);
        Populate(stats);

        yield break;
    }

    private void PostProcessSubject()
    {
        // Scales the model so its largest bounding dimension becomes 8 × modelScale, using s = 8 /
        // max(x, y, z) × modelScale. For example, bounds of 2×4×1 with modelScale 4 give s = 8 / 4
        // × 4 = 8.
        Vector3 lBounds    = UGen.GetBounds(_components.cachedGizmoGameObject).size;
        float   s          = lBounds.x;
        s                  = s < lBounds.y ? lBounds.y : s;
        s                  = s < lBounds.z ? lBounds.z : s;
        s                  = 8f / s;
        s                  *= _data.modelScale;
        float spinnableOffset = 210; //From Blender, center of model options
        _components.spinnableGizmoParent.localScale    = Vector3.one;
        _components.spinnableGizmoParent.eulerAngles = Vector3.zero;
        _components.cachedGizmoGameObject.transform.SetParent(_components.spinnableGizmoParent);
        _components.cachedGizmoGameObject.transform.localRotation = Quaternion.identity;
        _components.cachedGizmoGameObject.transform.localPosition = Vector3.zero;
        _components.cachedGizmoGameObject.transform.localScale = Vector3.one * s;

        LowerWheels(_components.cachedGizmoGameObject.transform);

        // The propeller list is rebuilt for each model so Update only spins the current model's
        // parts.
        _components.propellers = new List<GameObject>();
        foreach (VoxelData subject in _components.cachedGizmoGameObject.transform.GetComponentsInChildren<VoxelData>() ) {
            if (subject.hasCategory(VoxelCategories.Propeller))
            {
                _components.propellers.Add(subject.gameObject);
            }
        }
        // The yaw of the first steering-wheel seat is subtracted so the model turns to a fixed
        // facing; without a steering wheel the base offset is used. The parent's rotation was
        // zeroed above, so this world yaw is the seat's yaw within the model; for example, a seat
        // at 30° gives 210 − 30 = 180.
        GizmoSeat[] seats = _components.cachedGizmoGameObject.transform.GetComponentsInChildren<GizmoSeat>();
        for (int i = 0; i < seats.Length; i++)
        {
            if (seats[i].isSteeringWheel)
            {
                spinnableOffset -= seats[i].transform.eulerAngles.y;
                break;
            }
        }
        _components.spinnableGizmoParent.rotation = Quaternion.Euler(0, spinnableOffset, 0); 

        // If the leaving animation already finished, the reveal it deferred happens now.
        if (_data.scaleUpQueued)
        {
            UE_LeavingComplete();
        }
    }

    // Animation Event
    public void UE_LeavingComplete() {

        // If the new model isn't built yet, the reveal is deferred through scaleUpQueued for
        // PostProcessSubject to finish. Otherwise it shows the new model and destroys every object
        // under leavingGizmoParent.
        if (_components.cachedGizmoGameObject == null)
        {
            _data.scaleUpQueued = true;
            return;
        }

        _components.spinnableGizmoParent.gameObject.SetActive(true);

        foreach (Transform child in _components.leavingGizmoParent)
        {
            Destroy(child.gameObject);
        }
        _data.scaleUpQueued = false;
    }

    /// <summary>
    /// Moves each wheel voxel 0.5 down in its parent's local space.
    /// </summary>
    private void LowerWheels(Transform t) {
        foreach (WheelVoxel subject in t.GetComponentsInChildren<WheelVoxel>()) {
            subject.transform.localPosition -= new Vector3(0, 0.5f, 0);
        }
    }

    /// <summary>
    /// Each bar receives a fill of value / max, a second ratio (unencumbered / max for the movement
    /// stats, fixed otherwise), a label, a warning flag and its text. Handling warns when either
    /// the engine or the steering wheel is missing, and the engine message takes precedence.
    /// </summary>
    internal void Populate(GizmoAggregateStats stats)
    {
        //Weight
        float weightCapacity = stats.SupportedMass;
        float weightValue    = stats.Mass;
        // When mass reaches the supported mass, the fill becomes 0 and the second value 1. For
        // example, mass 30 of 120 gives 0.25 and 0 with the label "30/120", while mass 150 of 120
        // gives 0 and 1 with the label "150/120".
        bool  overPower      = weightValue >= weightCapacity;
        _components.weightStat.Populate(
            overPower ? 0 : weightValue  / weightCapacity,
            overPower ? 1 : 0,
            $"{Mathf.RoundToInt(weightValue)}/{Mathf.RoundToInt(weightCapacity)}",
            !stats.HasEngineBlock,
            "MISSING ENGINE"
        );

        //Max Durability
        _components.durabilityStat.Populate(
            stats.Durability.Value/ stats.Durability.Max,
            0,
            $"{Mathf.RoundToInt(stats.Durability.Value)}",
            false,
            string.Empty
        );

        //Max Might
        _components.mightStat.Populate(
            stats.Might.Value  / stats.Might.Max,
            0,
            $"{Mathf.RoundToInt(stats.Might.Value)}",
            !stats.HasGunMountBlock,
            "MISSING GUN MOUNT"
        );

        //Max Acceleration
        _components.accelerationStat.Populate(
            stats.Acceleration.Value/ stats.Acceleration.Max,
            stats.Acceleration.Unencumbered / stats.Acceleration.Max,
            $"{Mathf.RoundToInt(stats.Acceleration.Value)}",
            !stats.HasWheelOrPropeller,
            "MISSING WHEEL/PROPELLER"
        );

        //Max speed
        _components.topSpeedStat.Populate(
            stats.TopSpeed.Value / stats.TopSpeed.Max,
            stats.TopSpeed.Unencumbered / stats.TopSpeed.Max,
            $"{Mathf.RoundToInt(stats.TopSpeed.Value)}",
            !stats.HasWheelOrPropeller,
            "MISSING WHEEL/PROPELLER"
        );

        //Max Handling
        _components.handlingStat.Populate(
            stats.Handling.Value / stats.Handling.Max,
            stats.Handling.Unencumbered / stats.Handling.Max,
            $"{Mathf.RoundToInt(stats.Handling.Value)}",
            !stats.HasSteeringWheelBlock || !stats.HasEngineBlock,
            !stats.HasEngineBlock ? "MISSING ENGINE" : "MISSING STEERING WHEEL"
        );

        // Badges are destroyed and rebuilt on every call, one per listed enhancement, each using
        // that enhancement's icon and text from the gizmo data collection.
        ClearEnhancements();
        CreateEnhancements(stats.Enhancements);
    }

    private void CreateEnhancements(List<GizmoEnhancementType> enhancements)
    {
        GizmoDataCollection dataCollection = DataCollectionManager.instance.GizmoData;
        for (int i = 0; i < enhancements.Count; i++)
        {
            GizmoEnhancementData enhancementData = dataCollection.GetEnhancement(enhancements[i]);
            CreateEnhancement().Populate(enhancementData.EnhancementIcon, enhancementData.EnhancementText);
        }
    }

    /// <summary>
    /// Instantiates the badge under enhancementsContainer without keeping its world position, and
    /// records it so ClearEnhancements can destroy it.
    /// </summary>
    private GizmoStatViewEnhancement CreateEnhancement()
    {
        GameObject prefab = Instantiate(_prefabs.gizmoStatViewEnhancement.gameObject, _components.enhancementsContainer, false);
        GizmoStatViewEnhancement ge = prefab.GetComponent<GizmoStatViewEnhancement>();
        _components.enhancements.Add(ge);
        return ge;
    }

    private void ClearEnhancements()
    {
        for (int i = 0; i < _components.enhancements.Count; i++)
        {
            Destroy(_components.enhancements[i].gameObject);
        }
        _components.enhancements.Clear();
    }
}
