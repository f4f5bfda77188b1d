/*
 * In Awake, and only when mobile is set or the editor runs with forceEditor, it builds
 * loadedWindows. If processChildren is set, it first initializes the windows already under
 * windowParent, then instantiates each prefab in windowList under windowParent and calls Init on
 * it. WindowParentToggle reads loadedWindows in Start, after this Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class WindowLoader : MonoBehaviour
{
    public bool vr = true;
    public bool pc = true;
    public bool mobile = true;

    public bool processChildren;
    public bool forceEditor = true;

    public Transform windowParent;
    public List<Window> windowList;

    [System.NonSerialized] public List<Window> loadedWindows = new List<Window>();
    
    void Awake()
    {
        // Clearing keeps loadedWindows empty when the platform check fails.
        loadedWindows.Clear();
        
        //determine loading via platform
        if (
            mobile ||
            (Application.isEditor && forceEditor)
            )
        {
            // Gathered before instantiating, so new copies are not counted twice; inactive windows
            // are included.
            var children = windowParent.GetComponentsInChildren<Window>(true);
            if (processChildren)
            {
                foreach (var child in children)
                {
                    child.Init();
                    loadedWindows.Add(child);
                }
            }

            for (int i = 0; i < windowList.Count; i++)
            {
                if (windowList[i] != null)
                {
                    var windowObject = Instantiate(windowList[i].gameObject);
                    // Copies the prefab name so the instance lacks Unity's "(Clone)" suffix.
                    windowObject.name = windowList[i].name;
                    // false keeps the prefab's local position, rotation and scale under the new
                    // parent.
                    windowObject.transform.SetParent(windowParent, false);
                    var window = windowObject.GetComponent<Window>();
                    window.Init();
                    loadedWindows.Add(window);
				}
            }
        }
    }
}
