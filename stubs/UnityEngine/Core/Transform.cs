// Stand-in for the Unity engine: Transform hierarchy and RectTransform rect maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTr;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lpos; internal Quaternion lrot = Quaternion.identity; internal Vector3 lscale = Vector3.one;
        protected internal Transform() { }

        internal virtual void CopyFrom(Transform o) { lpos = o.lpos; lrot = o.lrot; lscale = o.lscale; }
        internal void ReplaceWith(Transform n)
        {
            n.parentTr = parentTr; n.children.AddRange(children);
            if (parentTr != null) parentTr.children[parentTr.children.IndexOf(this)] = n;
            foreach (var c in children) c.parentTr = n;
            children.Clear(); parentTr = null;
        }

        public virtual Vector3 localPosition { get => lpos; set => lpos = value; }
        public Quaternion localRotation { get => lrot; set => lrot = value.normalized; }
        public Vector3 localScale { get => lscale; set => lscale = value; }
        public Vector3 localEulerAngles { get => lrot.eulerAngles; set => lrot = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentTr == null ? localPosition : parentTr.TransformPoint(localPosition);
            set => localPosition = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTr == null ? lrot : parentTr.rotation * lrot;
            set => localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTr == null ? lscale : Vector3.Scale(parentTr.lossyScale, lscale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Matrix4x4 localToWorldMatrix => parentTr == null ? Matrix4x4.TRS(localPosition, lrot, lscale) : parentTr.localToWorldMatrix * Matrix4x4.TRS(localPosition, lrot, lscale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Transform relativeTo) => position += relativeTo ? relativeTo.TransformDirection(translation) : translation;
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = lrot * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = lrot * Quaternion.AngleAxis(angle, axis); else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public Transform parent { get => parentTr; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTr || destroyed) return;
            for (var t = p; t != null; t = t.parentTr) if (t == this) { Debug.LogError("Cannot make a transform a child of itself"); return; }
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            var old = parentTr;
            if (parentTr == null) go.sceneHandle = 0; else parentTr.children.Remove(this);
            parentTr = p;
            if (p != null) p.children.Add(this); else go.sceneHandle = old.root.gameObject.sceneHandle;
            if (worldPositionStays)
            {
                rotation = wr; position = wp;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
            }
            EngineHost.UpdateActivation(go);
            if (go.hierActive) EngineHost.Message(go, "OnTransformParentChanged", null);
            foreach (var t in new[] { old, p }) if (t != null && t.go.hierActive) EngineHost.Message(t.go, "OnTransformChildrenChanged", null);
        }
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null, true); }
        [Obsolete] public Transform FindChild(string n) => Find(n);
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.parentTr; if (t == null) return null; continue; }
                t = t.children.Find(c => c.go.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentTr) if (t == p) return true; return false; }
        public int GetSiblingIndex() => parentTr != null ? parentTr.children.IndexOf(this) : RootList().IndexOf(go);
        public void SetSiblingIndex(int index)
        {
            if (parentTr == null) { var l = EngineHost.objects; l.Remove(go); l.Insert(Math.Clamp(index, 0, l.Count), go); return; }
            var cs = parentTr.children; cs.Remove(this); cs.Insert(Math.Clamp(index, 0, cs.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        List<GameObject> RootList() => EngineHost.objects.FindAll(g => g.tr.parentTr == null && g.sceneHandle == go.sceneHandle);
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
        Vector2 amin = new Vector2(0.5f, 0.5f), amax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), apos, size = new Vector2(100, 100);
        float z;

        internal override void CopyFrom(Transform o)
        {
            base.CopyFrom(o);
            if (o is RectTransform r) { amin = r.amin; amax = r.amax; piv = r.piv; apos = r.apos; size = r.size; z = r.z; }
            else { z = o.lpos.z; apos = o.lpos; }
        }
        Rect ParentRect => parentTr is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 AnchorRef()
        {
            var pr = ParentRect;
            var a = amin + Vector2.Scale(amax - amin, piv);
            return pr.min + Vector2.Scale(pr.size, a);
        }
        public override Vector3 localPosition
        {
            get { var p = apos + AnchorRef(); return new Vector3(p.x, p.y, z); }
            set { apos = (Vector2)value - AnchorRef(); z = value.z; }
        }
        public Vector2 anchoredPosition { get => apos; set => apos = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(apos.x, apos.y, z); set { apos = value; z = value.z; } }
        public Vector2 sizeDelta { get => size; set => size = value; }
        public Vector2 anchorMin { get => amin; set => amin = value; }
        public Vector2 anchorMax { get => amax; set => amax = value; }
        public Vector2 pivot { get => piv; set => piv = value; }
        public Vector2 offsetMin
        {
            get => apos - Vector2.Scale(size, piv);
            set { var d = value - offsetMin; size -= d; apos += Vector2.Scale(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get => apos + Vector2.Scale(size, Vector2.one - piv);
            set { var d = value - offsetMax; size += d; apos += Vector2.Scale(d, piv); }
        }
        public Rect rect
        {
            get
            {
                var ps = ParentRect.size;
                var s = Vector2.Scale(ps, amax - amin) + size;
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin); fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax); fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float s)
        {
            int i = (int)axis; var ps = ParentRect.size;
            var sd = size; sd[i] = s - ps[i] * (amax[i] - amin[i]); size = sd;
        }
        /// <summary>
        /// The body is empty because this stub recomputes rect and positions from the stored fields
        /// on every read; Unity uses this call to force the RectTransform's cached data to be
        /// recalculated.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
