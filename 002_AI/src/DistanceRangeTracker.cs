/*
 * Follows the distance and horizontal bearing between a tracker object and a tracked object while
 * tracking is on. Callers set both objects and a descending array of distance thresholds, then
 * call StartTrackingGameObject. That restarts a TRoutine which updates CurrentDistanceIndex and
 * DegreeToRotate, yielding TRoutine.WaitFrames(10) between passes, until StopTrackingGameObject
 * clears isTracking. An index of -1 means there is no result yet or tracking has stopped.
 */
using System.Collections;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;

public class DistanceRangeTracker : MonoBehaviour
{
    public int CurrentDistanceIndex => currentDistanceIndex;
    public static Camera PlayerCamera => CameraManager.camera;
    public float DegreeToRotate => degreeToRotate;
    public bool IsTracking => isTracking;
    public float DeltaOffset { get => deltaOffset; set => deltaOffset = value; }

    private TRoutine trackGameObjectTroutine = TRoutine.Null;
    private int[] distanceRangesInMeters;
    private GameObject gameObjectTracker;
    private GameObject gameObjectToTrack;

    private int currentDistanceIndex = -1;
    private float degreeToRotate;
    private float deltaOffset = 1f;

    private bool isTracking;
    private float storedDistance = float.MaxValue;
    private Color randomDebugColor;

    public void UpdateGameObjectTracker(GameObject newGameObject) => gameObjectTracker = newGameObject;
    public void UpdateGameObjectToTrack(GameObject newGameObject) => gameObjectToTrack = newGameObject;

    /// <summary>
    /// Moves the tracker onto the tracked object's position and clears any Rigidbody velocity so
    /// old motion doesn't carry over. It then lifts the tracker one unit above.
    /// </summary>
    public void SetGameObjectTrackerAboveGameObjectToTrack()
    {
        if (gameObjectTracker != null && gameObjectToTrack != null)
        {
            gameObjectTracker.transform.SetPosition(gameObjectToTrack.transform.position);

            Rigidbody rigidbody = gameObjectTracker.GetComponent<Rigidbody>();
            if (rigidbody != null) rigidbody.velocity = Vector3.zero;

            gameObjectTracker.transform.SetYPosition(gameObjectToTrack.transform.position.y + 1f);
        }
    }

    public void EnableGameObjectTracker(bool enabled)
    {
        if (gameObjectTracker != null)
        {
            gameObjectTracker?.SetActive(enabled);
        }
    }

    public void EnableGameObjectToTrack(bool enabled)
    {
        if (gameObjectToTrack != null)
        {
            gameObjectToTrack?.SetActive(enabled);
        }
    }

    public void UpdateDistanceRangesInMeters(int[] newDistanceRangesInMeters) => distanceRangesInMeters = newDistanceRangesInMeters;

    /// <summary>
    /// distanceRangesInMeters must be set before this call, because the routine reads its Length on
    /// start.
    /// </summary>
    public void StartTrackingGameObject()
    {
        randomDebugColor = EvviNex.ColorEx.RandomColor();
        isTracking = true;
        currentDistanceIndex = -1;
        trackGameObjectTroutine = trackGameObjectTroutine.Restart(StartTrackingGameObjectRoutine()).SetPhase(RoutinePhase.Default);
    }

    IEnumerator StartTrackingGameObjectRoutine()
    {
        // Length is read once, so the threshold count is fixed for this run.
        int distanceRangesInMetersLength = distanceRangesInMeters.Length;

        while (isTracking)
        {
            // If either object is gone, the routine ends and leaves isTracking and the last index
            // as they were.
            if (gameObjectTracker == null || gameObjectToTrack == null)
                yield break;

            Vector3 trackerGameObjectsPosition = gameObjectTracker.transform.position;
            Vector3 trackedGameObjectsPosition = gameObjectToTrack.transform.position;

            // The distance is truncated to an int, so 19.9 m counts as 19.
            int distanceBetweenTrackedObjects = (int)Vector3.Distance(trackerGameObjectsPosition, trackedGameObjectsPosition);
            UpdateDegreesToRotate(trackerGameObjectsPosition, trackedGameObjectsPosition);

            // Expects descending thresholds. With {30, 20, 10} and 15 m, the index ends at 2 via i
            // = 1 and breaks there because 15 is not under 10.
            currentDistanceIndex = 0;
            // A distance above the first threshold leaves the index at 0. One below the last
            // threshold ends at Length - 1, so 5 m with {30, 20, 10} also gives 2.
            for (var i = 0; i < distanceRangesInMetersLength - 1; i++)
            {
                if (distanceBetweenTrackedObjects <= distanceRangesInMeters[i])
                {
                    currentDistanceIndex = i + 1;
                    if (distanceBetweenTrackedObjects >= distanceRangesInMeters[i + 1])
                        break;
                }
            }

            yield return TRoutine.WaitFrames(10);
        }
    }

    void UpdateDegreesToRotate(Vector3 trackerGameObjectsPosition, Vector3 trackedGameObjectsPosition)
    {
        Vector3 forwardToTrackedGameObject = trackedGameObjectsPosition - trackerGameObjectsPosition;
        Vector3 cameraForward = PlayerCamera.transform.forward;

        forwardToTrackedGameObject.y = 0;
        cameraForward.y = 0;

        // Both vectors are flattened first, so only the bearing around the up axis counts. The
        // signed angle is passed to ConvertRange with -180..180 and -60..60, then eased in with
        // Lerp at rate deltaTime * deltaOffset, which is about 0.017 per call at 60 fps with the
        // default of 1.
        float degree = Vector3.SignedAngle(forwardToTrackedGameObject, cameraForward, Vector3.up);
        degreeToRotate = Mathf.Lerp(degreeToRotate, MathEx.ConvertRange(-180f, 180f, -60f, 60f, degree), Time.deltaTime * deltaOffset);
    }

    public void StopTrackingGameObject()
    {
        isTracking = false;
        trackGameObjectTroutine.Stop();
        currentDistanceIndex = -1;
    }
}
