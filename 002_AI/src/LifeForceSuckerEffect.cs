using UnityEngine;

/// <summary>
/// Draws a two-point line between Sucker and Target, each raised 1.25 units along its own up axis.
/// </summary>
public class LifeForceSuckerEffect : MonoBehaviour {
    [System.NonSerialized]
    public GameObject Sucker;
    [System.NonSerialized]
    public GameObject Target;

    private LineRenderer LineRenderer;
    private Vector3[] Positions = new Vector3[2];

    private void Awake() {
        LineRenderer = GetComponent<LineRenderer>();
    }

    private void Update() {
        // Uses "== null", which includes Unity's destroyed-object check, so a destroyed Sucker or
        // Target is caught here.
        if (Sucker == null || Target == null) {
            return;
        }

        Positions[0] = Sucker.transform.position + Sucker.transform.up * 1.25f;
        Positions[1] = Target.transform.position + Target.transform.up * 1.25f;

        LineRenderer.SetPositions(Positions);
    }

}
