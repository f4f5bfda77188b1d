/*
 * Spawns billboards registered on voxels of a given VoxelType, and runs a full-screen popup
 * sequence that ends by adding such a billboard. Every billboard created is kept in billboards
 * until DeleteNotification or Cleanup destroys it. The popup path sets notificationAnimFinished,
 * which DisableBlockingCoroutine reads to decide how long the blocking background stays up.
 * AddNotification needs a world camera on the canvas and a matching voxel; otherwise it returns
 * null.
 */
using UnityEngine;
using EvviNex.TRoutines;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class NotificationManager : SingleMonoBehaviour<NotificationManager>
{
    [SerializeField] NotificationBillboard notificationPrefab;
    [SerializeField] NotificationBillboard upgradeNotificationPrefab;

    [SerializeField] NotificationPopup notificationPopup;
    [SerializeField] NotificationBobber notificationBobber;
    [SerializeField] GameObject blockingBackground;
    
    List<NotificationBillboard> billboards = new List<NotificationBillboard>();

    Coroutine checkUpdates;
    bool notificationAnimFinished;

    public Camera camera => GetComponent<Canvas>().worldCamera;

    public static Camera worldCamera => CameraManager.camera;

    public RectTransform rectTrans { get { return transform as RectTransform; } }

    CanvasGroup canvasGroup { get { return GetComponent<CanvasGroup>(); } }
    /// <summary>
    /// The integer division happens before the conversion to float, so a height of 1081 gives 540,
    /// not 540.5.
    /// </summary>
    float screenHalfHeight => Screen.height / 2;

    public bool HasNotifications()
    {
        return billboards.Count > 0;
    }

    public void AddFullNotification(string msg, VoxelType kioskData, Vector3 offset)
    {
        notificationAnimFinished = false;
        blockingBackground.SetActive(true);
        // Zero-duration tweens snap the popup and bobber back to their start layout, so a repeated
        // call animates from the same place.
        LeanTween.moveY(notificationPopup.transform as RectTransform, 0, 0);
        LeanTween.move(notificationBobber.transform as RectTransform, new Vector3(-480, 0, 0), 0);
        LeanTween.scale(notificationBobber.transform as RectTransform, new Vector3(1, 1, 1), 0);
        notificationPopup.canvasGroup.SetAlpha1();
        notificationBobber.canvasGroup.SetAlpha1();
        notificationPopup.SetText(msg);

        StartCoroutine(AnimateNotification(kioskData, offset));
    }

    IEnumerator AnimateNotification(VoxelType kioskData, Vector3 offset)
    {
        var popupTrans = notificationPopup.transform as RectTransform;
        var bobberTrans = notificationBobber.transform as RectTransform;
        // Both slide in over 0.5 s and hold until 3.5 s have passed; the popup then fades over
        // 0.75 s, and the flag is set after UGen.waitFor1Second.
        LeanTween.moveY(popupTrans, -460, 0.5f);
        LeanTween.moveY(bobberTrans, -390, 0.5f);
        yield return new WaitForSeconds(3.5f);
        LeanTween.alphaCanvas(notificationPopup.canvasGroup, 0, 0.75f);
        yield return UGen.waitFor1Second;
        notificationAnimFinished = true;
        var voxelData = ConstructionGameStateManager.GetFirstVoxelData(kioskData);
        // With no voxel of that type, the background and positions are reset at once and no
        // billboard is created.
        if (voxelData == null)
        {
            blockingBackground.SetActive(false);
            notificationBobber.canvasGroup.SetAlpha0();
            LeanTween.moveY(popupTrans, 0, 0);
            LeanTween.moveY(bobberTrans, 0, 0);
            yield break;
        }
        // The bobber flies to the voxel, and the FTUE billboard is added and the layout reset only
        // when that move completes.
        notificationBobber.MoveToAndScaleOut(voxelData.transform, ()=>{
            AddNotification(NotificationType.FTUE, kioskData, offset);
            blockingBackground.SetActive(false);
            notificationBobber.canvasGroup.SetAlpha0();
            LeanTween.moveY(popupTrans, 0, 0);
            LeanTween.moveY(bobberTrans, 0, 0);
        });
    }

    public NotificationBillboard AddNotification(NotificationType type, VoxelType kioskData, Vector3 offset)
    {
        // A canvas without a world camera falls back to UIManager.uiCamera; if that is also
        // missing, the call logs an error and returns null.
        if (camera == null)
        {
            GetComponent<Canvas>().worldCamera = UIManager.uiCamera;
        }

        if (camera == null)
        {
            Debug.LogError("Couldn't find camera; Aborting adding notification! Is there no camera attached to the NotificationManager canvas??");
            return null;
        }

        var data = ConstructionGameStateManager.GetFirstVoxelData(kioskData);
        if (data == null)
        {
            return null;
        }

        GameObject billboardObject = null;
        // Only Daldatec uses the plain prefab; every other type gets the upgrade prefab.
        if (type == NotificationType.Daldatec)
        {
            billboardObject = Instantiate(notificationPrefab.gameObject);
        }
        else
        {
            billboardObject = Instantiate(upgradeNotificationPrefab.gameObject);
        }

        // false keeps the prefab's local layout instead of preserving its world position under the
        // canvas.
        billboardObject.transform.SetParent(transform, false);

        NotificationBillboard billboard = billboardObject.GetComponent<NotificationBillboard>();
        billboard.RegisterTarget(data.transform, offset);
        billboards.Add(billboard);
        return billboard;
    }

    public void DeleteNotification(NotificationBillboard billboard)
    {
        var foundTarget = false;
        // Scans a copy so the list can be changed inside the loop; only the first match is
        // removed.
        foreach (var notif in billboards.ToArray())
        {
            if (notif == billboard)
            {
                foundTarget = true;
                billboards.Remove(notif);
                break;
            }
        }
        // The object is destroyed even when it was not in the list; the error is logged
        // afterwards.
        Destroy(billboard.gameObject);

        if (!foundTarget)
        {
            Debug.LogError("Couldn't find the notification you were trying to destroy!");
        }
    }

    public void ForceDisableBlockingBackground()
    {
        StartCoroutine(DisableBlockingCoroutine());
    }

    IEnumerator DisableBlockingCoroutine()
    {
        // If the popup has finished, the background goes off now; otherwise it stays up 3.5 s
        // more. The final line hides it in both cases.
        if (notificationAnimFinished)
        {
            blockingBackground.SetActive(false);
        }
        else
        {
            yield return new WaitForSeconds(3.5f);
        }
        blockingBackground.SetActive(false);
    }

    void ShowNotifications()
    {
        canvasGroup.SetAlpha1();
    }

    void HideNotifications()
    {
        canvasGroup.SetAlpha0();
    }

    public void ToggleNotifications(bool enable)
    {
        if (enable)
        {
            ShowNotifications();
        }
        else
        {
            HideNotifications();
        }
    }

    public void CheckForUpdates()
    {
        // Any running check is stopped and every billboard is destroyed before a new check starts.
        if (checkUpdates != null)
        {
            StopCoroutine(checkUpdates);
        }
        Cleanup();
        checkUpdates = StartCoroutine(CheckUpdates());
    }

    IEnumerator CheckUpdates()
    {
        yield return UGen.waitFor1Second;
    }

    public void Cleanup()
    {
        // Destroys each billboard from a copy, then clears the list so it ends empty.
        foreach (var notif in billboards.ToArray())
        {
            Destroy(notif.gameObject);
        }
        billboards.Clear();       
    }
}
