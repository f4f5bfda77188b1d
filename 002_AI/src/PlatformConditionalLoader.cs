/*
 * Instantiates lists of prefabs under a parent when the object wakes, either at once or after a
 * delay in seconds through Invoke. Of the three platform flags, DoLoad checks only mobile, so a
 * list with mobile unset loads nothing.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class PlatformConditionalLoader : MonoBehaviour
{
    [SerializeField] float delay;
    public Transform parent;
    public LoadList[] loadLists;

    private void Awake()
    {
        if (delay == 0)
        {
            DoLoad();
        } else
        {
            // Invoke finds DoLoad by its name string, so renaming the method breaks delayed
            // loading.
            Invoke("DoLoad", delay);
        }
    }

    void DoLoad()
    {
        for (int i = 0; i < loadLists.Length; i++)
        {
            LoadList curLoadList = loadLists[i];
            for (int j = 0; j < curLoadList.toLoad.Length; j++)
            {
                    if (curLoadList.mobile)
                    {
                        // Passing false keeps each prefab's local transform values relative to
                        // parent.
                        Instantiate(curLoadList.toLoad[j], parent, false);
                    }
            }
        }
    }

    [System.Serializable]
    public struct LoadList
    {
        [HorizontalGroup("Toggles", LabelWidth = 25f)] public bool vr;
        [HorizontalGroup("Toggles")] public bool pc;
        [HorizontalGroup("Toggles"), LabelWidth(50)] public bool mobile;
        public GameObject[] toLoad;
    }
}
