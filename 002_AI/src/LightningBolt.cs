using UnityEngine;

/// <summary>
/// A jagged bolt drawn with a LineRenderer from this object to target, re-jittered every frame;
/// hidden while there is no target.
/// </summary>
public class LightningBolt : MonoBehaviour
{
    public Transform target;
    [SerializeField] private LineRenderer line;
    [SerializeField] private int segments = 8;
    [SerializeField] private float jitter = 0.25f;

    private void Awake()
    {
        if (line == null) line = GetComponent<LineRenderer>();
    }

    private void Update()
    {
        if (line == null) return;
        line.enabled = target != null;
        if (target == null) return;
        Vector3 a = transform.position, b = target.position;
        line.positionCount = segments + 1;
        for (int i = 0; i <= segments; i++)
        {
            var p = Vector3.Lerp(a, b, (float)i / segments);
            if (i > 0 && i < segments) p += Random.insideUnitSphere * jitter;
            line.SetPosition(i, p);
        }
    }
}
