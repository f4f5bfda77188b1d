/*
 * Scene singleton whose Awake only runs the base class setup.
 */
using UnityEngine;

public class EnvironmentObjectsManager : SingleMonoBehaviour<EnvironmentObjectsManager> {
    ForceFieldEffect[] forceFields;

    protected override void Awake() {
        base.Awake();
    }
}
