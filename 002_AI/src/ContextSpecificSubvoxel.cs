/*
 * Child objects that are shown only in the level-gizmo build view: during construction, outside
 * preview mode, with a gizmo level loaded. A static list of every instance lets
 * ChangeDependantStates re-check all of them after a state change.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContextSpecificSubvoxel : MonoBehaviour
{
    [SerializeField] bool _showOnlyInGizmoBuild = true;
    static List<ContextSpecificSubvoxel> _instances = new List<ContextSpecificSubvoxel>();
    
    public static void ChangeDependantStates() {
        for(int i=0; i<_instances.Count; ++i) {
            _instances[i].ChangeState();
        }
    }

    public void ChangeState() {
        bool shouldActivate = false;
        // With this flag off, shouldActivate stays false, so the object is always hidden.
        if (_showOnlyInGizmoBuild) {
            shouldActivate = GameStateManager.gameState == GameState.construction && !GameStateManager.isPreviewMode && SaveLoadManager.isLevelGizmo;
        }
        gameObject.SetActive(shouldActivate);
    }

    void Awake() 
    {
        // Registered in Awake rather than OnEnable, so deactivated instances stay in the list and
        // can be turned back on.
        _instances.Add(this);
    }

    void OnDestroy() 
    {
        _instances.Remove(this);
    }

    void OnEnable()
    {
        ChangeState();
    }
}
