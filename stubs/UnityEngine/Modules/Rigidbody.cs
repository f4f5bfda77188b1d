// Stand-in for the Unity engine: Rigidbody integrating velocity, forces, gravity and drag each fixed step, then the contact pass (no collision response).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> all = new List<Rigidbody>();
        static Rigidbody()
        {
            EngineHost.Resetting += () => all.Clear();
            EngineHost.PhysicsStep += StepAll;
            EngineHost.PhysicsStep += Physics.Contacts;
        }
        public Rigidbody() { all.Add(this); }
        internal override Object CloneObject() { var c = base.CloneObject(); all.Add((Rigidbody)c); return c; }

        Vector3 vel, angVel, accel, dv, angAccel, dAng;
        Vector3? movePos; Quaternion? moveRot;
        /// <summary>
        /// Bodies here sleep only when Sleep is called; Unity also puts slow-moving bodies to sleep
        /// by itself.
        /// </summary>
        bool sleeping;
        float m = 1f;

        public Vector3 velocity { get => vel; set { vel = value; sleeping = false; } }
        public Vector3 angularVelocity { get => angVel; set { angVel = value; sleeping = false; } }
        public float mass { get => m; set => m = Mathf.Max(value, 1e-7f); }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e10f;
        public Vector3 centerOfMass { get; set; }
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MovePosition(Vector3 position) => movePos = position;
        public void MoveRotation(Quaternion rot) => moveRot = rot;
        public void Sleep() { sleeping = true; vel = angVel = Vector3.zero; }
        public void WakeUp() => sleeping = false;
        public bool IsSleeping() => sleeping;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: accel += force / m; break;
                case ForceMode.Acceleration: accel += force; break;
                case ForceMode.Impulse: dv += force / m; break;
                default: dv += force; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            sleeping = false;
            // Torque is divided by the inertia tensor along world axes, ignoring
            // inertiaTensorRotation and the body's rotation, which Unity takes into account.
            var it = inertiaTensor; var inv = new Vector3(1 / Mathf.Max(it.x, 1e-7f), 1 / Mathf.Max(it.y, 1e-7f), 1 / Mathf.Max(it.z, 1e-7f));
            switch (mode)
            {
                case ForceMode.Force: angAccel += Vector3.Scale(torque, inv); break;
                case ForceMode.Acceleration: angAccel += torque; break;
                case ForceMode.Impulse: dAng += Vector3.Scale(torque, inv); break;
                default: dAng += torque; break;
            }
        }
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var from = explosionPosition - Vector3.up * upwardsModifier;
            var d = worldCenterOfMass - from; float dist = d.magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float scale = explosionRadius > 0 ? 1 - dist / explosionRadius : 1;
            // The push acts at the centre of mass, so it adds no spin, unlike Unity, which applies
            // it at the nearest collider point.
            AddForce((dist > 0 ? d / dist : Vector3.up) * explosionForce * scale, mode);
        }
        public Vector3 GetPointVelocity(Vector3 worldPoint) => vel + Vector3.Cross(angVel, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));

        static void StepAll()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var rb in all.ToArray())
            {
                if (rb.destroyed || rb.go == null) { all.Remove(rb); continue; }
                if (rb.go.hierActive) rb.Step(dt);
            }
        }

        void Step(float dt)
        {
            var tr = transform;
            if (movePos.HasValue) { tr.position = movePos.Value; movePos = null; }
            if (moveRot.HasValue) { tr.rotation = moveRot.Value; moveRot = null; }
            if (isKinematic || sleeping) { accel = dv = angAccel = dAng = Vector3.zero; return; }
            var g = useGravity ? Physics.gravity : Vector3.zero;
            vel += (accel + g) * dt + dv;
            angVel += angAccel * dt + dAng;
            accel = dv = angAccel = dAng = Vector3.zero;
            vel *= Mathf.Clamp01(1 - drag * dt);
            angVel *= Mathf.Clamp01(1 - angularDrag * dt);
            if (angVel.magnitude > maxAngularVelocity) angVel = angVel.normalized * maxAngularVelocity;
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) vel.x = 0;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) vel.y = 0;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) vel.z = 0;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) angVel.x = 0;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) angVel.y = 0;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) angVel.z = 0;
            tr.position += vel * dt;
            float w = angVel.magnitude;
            // The body turns about its transform's pivot, not about centerOfMass as in Unity.
            if (w > 1e-9f) tr.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angVel / w) * tr.rotation;
        }
    }
}
