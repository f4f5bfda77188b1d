// Stand-in for the A* Pathfinding Project: seekers get a straight path (no graph) one frame later; pools and vector maths as called.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error { get; private set; }
        public string errorLog { get; private set; } = "";
        readonly List<object> claimed = new List<object>();

        public void Error() => FailWithError("Path was canceled");
        public void FailWithError(string msg) { error = true; errorLog += msg; }
        public void Claim(object o)
        {
            if (o == null) throw new ArgumentNullException(nameof(o));
            if (claimed.Contains(o)) throw new ArgumentException("You have already claimed the path with that object (" + o + "). Are you claiming the path with the same object twice?");
            claimed.Add(o);
        }
        public void Release(object o, bool silent = false)
        {
            if (!claimed.Remove(o) && !silent) throw new ArgumentException("You are releasing a path which is not claimed at all (most likely it has been pooled already). Are you releasing the path with the same object (" + o + ") twice?");
        }
    }

    public class ABPath : Path
    {
        public Vector3 startPoint, endPoint, originalStartPoint, originalEndPoint;
        public static ABPath Construct(Vector3 start, Vector3 end)
        {
            var p = new ABPath { startPoint = start, endPoint = end, originalStartPoint = start, originalEndPoint = end };
            p.vectorPath.Add(start); p.vectorPath.Add(end);
            return p;
        }
    }

    public class Seeker : MonoBehaviour
    {
        public OnPathDelegate pathCallback;
        public int traversableTags = -1;
        Path path;
        OnPathDelegate tmpCallback;
        int requestFrame;
        bool pending;

        public Path GetCurrentPath() => path;
        public bool IsDone() => !pending;

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            if (pending) path.Error();
            path = ABPath.Construct(start, end);
            tmpCallback = callback;
            requestFrame = Time.frameCount;
            pending = true;
            return path;
        }

        public void CancelCurrentPathRequest(bool pool = true)
        {
            if (!pending) return;
            pending = false;
            path.Error();
        }

        void Update()
        {
            if (!pending || Time.frameCount <= requestFrame) return;
            pending = false;
            var p = path;
            if (p.error) return;
            tmpCallback?.Invoke(p);
            pathCallback?.Invoke(p);
        }
    }

    // Path modifiers: a straight two-point path has nothing to funnel or smooth.
    public class FunnelModifier : MonoBehaviour { }
    public class SimpleSmoothModifier : MonoBehaviour { }

    public class NNConstraint
    {
        public static NNConstraint Default => new NNConstraint();
    }

    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 position;
        public NNInfo(GraphNode node) { this.node = node; position = node != null ? node.position : Vector3.zero; }
    }

    public class GraphNode
    {
        public Vector3 position;
        public GraphNode(Vector3 position) { this.position = position; }
    }

    // Without a scanned grid every point is its own nearest node and nothing blocks a line.
    public class LayerGridGraph
    {
        public GraphNode GetNearestNode(Vector3 position, NNConstraint constraint, int searchRadius) => new GraphNode(position);
        public bool Linecast(GraphNode fromNode, GraphNode toNode) => false;
    }

    public class AstarData
    {
        public LayerGridGraph layerGridGraph = new LayerGridGraph();
    }

    public class AstarPath : MonoBehaviour
    {
        public static AstarPath active;
        public AstarData data = new AstarData();
        // No scanned navmesh: the nearest walkable point is the point itself.
        public NNInfo GetNearest(Vector3 position, NNConstraint constraint = null) => new NNInfo(new GraphNode(position));
        void Awake() => active = this;
        void OnDestroy() { if (active == this) active = null; }
    }

    public static class VectorMath
    {
        // Factor t of the point on the infinite line through a and b closest to point (0 at a, 1 at b).
        public static float ClosestPointOnLineFactor(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
        {
            var dir = lineEnd - lineStart;
            float sq = dir.sqrMagnitude;
            return sq <= 0.000001f ? 0f : Vector3.Dot(point - lineStart, dir) / sq;
        }
    }
}

namespace Pathfinding.Util
{
    // Shared arrays by power-of-two length; Claim gives an array at least that long.
    public static class ArrayPool<T>
    {
        static readonly Stack<T[]>[] pool = new Stack<T[]>[31];

        public static T[] Claim(int minimumLength)
        {
            if (minimumLength <= 0) return Array.Empty<T>();
            int bucket = 0;
            while ((1 << bucket) < minimumLength && bucket < 30) bucket++;
            lock (pool)
            {
                var s = pool[bucket];
                if (s != null && s.Count > 0) return s.Pop();
            }
            return new T[1 << bucket];
        }

        public static void Release(T[] array)
        {
            if (array == null || array.Length == 0) return;
            int len = array.Length, bucket = 0;
            while ((1 << bucket) < len && bucket < 30) bucket++;
            if ((1 << bucket) != len) return;
            Array.Clear(array, 0, len);
            lock (pool) (pool[bucket] ?? (pool[bucket] = new Stack<T[]>())).Push(array);
        }
    }
}

namespace Pathfinding.RVO
{
    // Local avoidance lives here in the real package; the game imports the namespace and uses none of it.
    public class RVOController : MonoBehaviour { }
}
