using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Records world positions of a transform, one per Sample call, for building a tracer.
/// </summary>
public class TransformSampler
{
    public List<Vector3> Data
    {
        get
        {
            return _data;
        }
    }
    public void Reset()
    {
        _data.Clear();
    }

    public void Sample(Transform transform)
    {
        _data.Add(transform.position);
    }

    private List<Vector3> _data = new List<Vector3>();
}



/// <summary>
/// Behavior for a non-moving bullet tracer
/// </summary>
public class BulletTracer : MonoBehaviour
{
    /// <summary>
    /// The positions of the BulletTracer will be the positions this transform was at over time.
    /// </summary>
    private Transform _transform;

    /// <summary>
    /// The material to use for rendering
    /// </summary>
    private Material _material;

    /// <summary>
    /// A shared procedural cylinder mesh that doesn't exist within Unity.  The
    /// mesh has the dimensions of a 1 x 1 cylinder so we can scale it very easily
    /// with our own transform to pretty much exactly what we need.
    /// </summary>
    private Mesh _cylinderMesh;

    private List<GameObject> _markers = new List<GameObject>();

    // If we want multiple rendered bullet tracers with different widths we'll have to make this a
    // variable in each BulletTrace object.
    private const float TRACER_RADIUS = 0.3f;

    private const float TRACER_RATIO = 0.75f;
    private const float SCALE_RATIO = 1.01f;
    private const string MATERIAL_RESOURCE_PATH = "Materials/BulletTracer";
    private const int NUM_DIVISIONS = 20;

    void Start()
    {
        _transform = this.gameObject.transform;
        _material = (Material)Resources.Load(MATERIAL_RESOURCE_PATH, typeof(Material));
        _cylinderMesh = GenerateMesh();
    }

    void Update()
    {
        // bullet tracers don't move
    }

    private void Reset()
    {
        foreach (GameObject marker in _markers)
        {
            Object.Destroy(marker);
        }
        _markers.Clear();
    }

    public void SetData(TransformSampler sampler)
    {
        Reset();
        var data = sampler.Data;
        // Only the first 75% of samples are drawn. From 10 samples, 7 segments use indices 0 to 7,
        // so data[i + 1] stays in range.
        var numSegments = Mathf.FloorToInt(TRACER_RATIO * data.Count);
        if (numSegments > 0)
        {
            var minDist = 0.15f;
            var previous = data[0];
            CreateEnd(previous);
            for(int i = 0; i < numSegments; i++)
            {
                var next = data[i + 1];
                var dist = (next - previous).magnitude;
                // Samples closer than 0.15 to the last kept point are skipped. The gap then grows
                // until a segment is drawn.
                if (dist > minDist)
                {
                    CreateSegment(previous, next);
                    previous = next;
                }
            }
            // The second end cap sits on the last kept point, not the last sample.
            CreateEnd(previous);
        }
    }

    private void CreateEnd(Vector3 position)
    {
        var marker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        marker.name = "end";
        var markerTransform = marker.transform;
        markerTransform.parent = _transform;
        markerTransform.position = position;
        markerTransform.localScale = new Vector3(TRACER_RADIUS, TRACER_RADIUS, TRACER_RADIUS);
        _markers.Add(marker);
        SetMaterial(marker);
    }

    private static readonly Vector3 SEGMENT_MARKER_POSITION_OFFSET = new Vector3(0, 0, 0.5f);
    private static readonly Vector3 SEGMENT_MARKER_EULER_ANGLES = new Vector3(90, 0, 0);
    private static readonly Vector3 SEGMENT_MARKER_SCALE = new Vector3(1, 0.5f, 1);

    private void CreateSegment(Vector3 startPosition, Vector3 endPosition)
    {
        GameObject marker = new GameObject();
        marker.name = "segment";
        Transform markerTransform = marker.transform;
        markerTransform.parent = _transform;
        markerTransform.position = startPosition;
        // The segment root faces the end point, so the child cylinder's local z runs along the
        // segment.
        markerTransform.LookAt(endPosition);
        _markers.Add(marker);
        var lineElement = CreateCylinder();
        var lineTransform = lineElement.transform;
        lineTransform.parent = markerTransform;
        var distance = (endPosition - startPosition).magnitude;
        // A 1% overlap in length keeps neighbouring segments from showing seams.
        var elementScaleZ = SCALE_RATIO * distance;
        lineTransform.localPosition = Vector3.zero;
        var rotation = Quaternion.identity;
        lineTransform.localRotation = rotation;
        lineTransform.localScale = new Vector3(TRACER_RADIUS, TRACER_RADIUS, elementScaleZ);
        SetMaterial(lineElement);
    }


    private void SetMaterial(GameObject go)
    {
        Collider collider = go.GetComponent<Collider>();
        if (null != collider)
        {
            // Colliders are removed so tracer markers never interact with physics.
            Object.Destroy(collider);
        }
        MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
        meshRenderer.receiveShadows = false;
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        meshRenderer.sharedMaterial = _material;
    }


    /// <summary>
    /// Creates a GameObject with the procedural cylinder mesh
    /// </summary>
    /// <returns></returns>
    private GameObject CreateCylinder()
    {
        GameObject go = new GameObject() { name = "Cylinder" };
        var meshRenderer = go.AddComponent<MeshRenderer>();
        var meshFilter = go.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = _cylinderMesh;
        return go;
    }


    /// <summary>
    /// Create an unit cylinder mesh.  If the procedural Terrain were in it's final incarnation this would just be
    /// part of that procedural mesh.
    /// </summary>
    /// <returns></returns>
    private Mesh GenerateMesh()
    {
        Mesh mesh = new Mesh();

        // this cylinder will be unit size
        const float RADIUS = 0.5f;
        const float HEIGHT = 1;

        // there will be two vertices for the sides at each step
        int numVertices = NUM_DIVISIONS * 2;

        Vector3[] vertices = new Vector3[numVertices];


        // First we make the cylinder walls.
        // We create rings of vertices around the local z-axis.
        //
        // There are two vertices at each step.
        // 0: The first vertex is part of the ring at the local z origin, and the second is part of the same ring
        //    offset on the z-axis by the height.
        // 2: The third vertex is the next position around the ring, and the fourth is a matching vertex with the same
        //    angle.
        for (int i = 0; i < NUM_DIVISIONS; i++)
        {
            // With 20 divisions the ring steps by 18 degrees, radius 0.5 around z, so diameter and
            // length are both 1 before scaling.
            var theta = 2 * ((float)i) * Mathf.PI / NUM_DIVISIONS;
            var thisXCoordinate = (Mathf.Cos(theta) * RADIUS);
            var thisYCoordinate = (Mathf.Sin(theta) * RADIUS);
            vertices[2 * i] = new Vector3(thisXCoordinate, thisYCoordinate, 0);
            vertices[2 * i + 1] = new Vector3(thisXCoordinate, thisYCoordinate, HEIGHT);
        }

        mesh.vertices = vertices;

        // Two triangles per division give six indices for each division, which equals three times
        // the vertex count.
        var numIndices = 3 * numVertices;
        int[] indices = new int[numIndices];

        // Now we build triangles by connecting the vertices we placed.
        // We start at the local z origin with index 0 and build two triangles forming a the face of a quadrilateral
        // that forms from the z origin up the z-axis to point indices 1 and 3.
        //
        // We then move around the ring to the next two triangles, which we connect by making them share index 2 and 3
        // that were part of the previous triangles.
        //
        // Next we close the ring by sharing indices 0 and 1.
        for (var i = 0; i < NUM_DIVISIONS; ++i)
        {
            var thisOffset = 3 * 2 * i;
            var firstVertexIndex = 2 * i;
            indices[thisOffset + 0] = firstVertexIndex;
            // The modulo wraps the last quad back to vertices 0 and 1 to close the tube. There are
            // no end caps.
            indices[thisOffset + 1] = (firstVertexIndex + 2) % numVertices;
            indices[thisOffset + 2] = (firstVertexIndex + 1) % numVertices;
            indices[thisOffset + 3] = (firstVertexIndex + 2) % numVertices;
            indices[thisOffset + 4] = (firstVertexIndex + 3) % numVertices;
            indices[thisOffset + 5] = (firstVertexIndex + 1) % numVertices;
        }

        mesh.triangles = indices;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}
