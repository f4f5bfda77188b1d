/*
 * Keeps windowParent active only while at least one Window beneath it is active, rechecking after
 * every push and pop. It watches WindowLoader's loaded windows, or windowParent's children when no
 * loader is set.
 */
using UnityEngine;

public class WindowParentToggle : MonoBehaviour
{
    public GameObject windowParent;
    public WindowLoader windowLoader;

    /// <summary>
    /// Start runs after WindowLoader's Awake, so loadedWindows is already filled.
    /// </summary>
    void Start()
    {
        var children = windowLoader ? windowLoader.loadedWindows.ToArray() : windowParent.GetComponentsInChildren<Window>(true);
        for (int i = 0; i < children.Length; i++)
        {
            children[i].onPush.AddListener(CheckOpenWindows);
            children[i].onPop.AddListener(CheckOpenWindows);
        }
    }

    void CheckOpenWindows()
    {
        // Inactive children are included, so a window pushed while the parent is hidden reopens it.
        var children = windowParent.GetComponentsInChildren<Window>(true);

        bool isOpen = false;

        for (int i = 0; i < children.Length; i++)
        {
            if (children[i].gameObject.activeSelf)
            {
                isOpen = true;
                break;
            }
        }

        // Hidden when no child window is active, for example after popping the last one.
        windowParent.SetActive(isOpen);
    }
}
