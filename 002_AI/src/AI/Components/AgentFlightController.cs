/*
 * Flies a Rigidbody agent toward a target, either along a path requested from the Seeker or
 * straight at the target point. SetTarget starts a path request, and OnPathReady stores the path's
 * vectorPath as the waypoint list and switches the state to Moving. While the state is not None,
 * FixedUpdate picks a look-ahead point on the current waypoint segment, turns it into a desired
 * velocity, blends in oscillating wind, and steers the body by torque. A ThreeAxisPID converts the
 * gap between the actual and desired velocity into an acceleration. Awake must run before any
 * other call, because it caches the components, the waypoint list and the PID.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.RVO;
using u;
using static UGen;
using UnityEngine;
using Sirenix.OdinInspector;
using TimeSpan = System.TimeSpan;

namespace AI.Components
{
    public class AgentFlightController : MonoBehaviour, AI.Core.IMotionController
    {
        public Vector3 maxForces;
        public Vector3 thrust = new Vector3(1, 1, 1);
        public float Kp = 4f;
        public float Ki = 0.007f;
        public float Kd;
        public float forwardLook = 1;
        public float windCycleRate = 1.5f;
        public Vector3 minWind = Vector3.zero;
        public Vector3 maxWind = Vector3.one;
        public float minWindK = 1;
        public float maxWindK = 2;
        [Range(0, 1)]
        public float maxWindBlend = 0.5f;
        [Range(0, 15)]
        public float targetAltitude = 4;
        public float turningSpeed = 5;
        public float accelerationKd = 1;
        public Vector3 Target => target;
        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }
        
        /// <summary>
        /// Squared XZ distance for advancing waypoints, so a waypoint counts as reached within 2
        /// units horizontally.
        /// </summary>
        private const float PickNextWaypointDistSq = 4;
        private State state = State.None;

        private Transform tr;
        private Rigidbody rb;
        private Seeker seeker;
        private AgentController agent;
        private ThreeAxisPID velocityController;

        private float speed;
        private Vector3 currentVelocity;
        private Vector3 target;
        /// <summary>
        /// Multiplies targetAltitude in CalculateVelocity: 1 adds the hover height and 0 keeps the
        /// target at waypoint height.
        /// </summary>
        private int wantsGround = 1;
        private bool hasTarget;
        private Vector3 crossUpdate;
        private Vector3 windForces;
        private float windStrength;
        [ReadOnly]
        public float windBlend;
        /// <summary>
        /// Claimed in OnPathReady and released in ClearPath or when a newer path replaces it.
        /// </summary>
        private Path path;
        /// <summary>
        /// After a path arrives this is the same list object as path.vectorPath, so InjectWaypoint
        /// edits it directly.
        /// </summary>
        private List<Vector3> waypoints;
        private int currentWaypointIndex;

        enum State
        {
            RequestingPath,
            Moving,
            None,
        }
        
        protected void Awake()
        {
            tr = transform;
            rb = GetComponent<Rigidbody>();
            seeker = GetComponent<Seeker>();
            agent = GetComponent<AgentController>();
            waypoints = new List<Vector3>();
            SetupControllers();
        }

        public void SetTarget(Vector3 target)
        {
            this.target = target;
            hasTarget = true;
            state = State.RequestingPath;
            seeker.StartPath(tr.position, target, OnPathReady);
        }

        /// <summary>
        /// Stores a target without a path request or state change, so it only moves the agent once
        /// the state has already left None.
        /// </summary>
        public void SetTargetNoPath(Vector3 target)
        {
            this.target = target;
            hasTarget = true;
        }

        public void ClearPath()
        {
            hasTarget = false;
            seeker.CancelCurrentPathRequest();
            waypoints.Clear();
            if (path != null)
            {
                path.Release(this);
                path = null;
            }
        }

        public void TouchedGround()
        {
        }
        
        protected void FixedUpdate()
        {
            switch (state)
            {
                // Nothing is simulated until SetTarget or a finished path moves the state out of
                // None.
                case State.None: return;
            }
            
            var deltaTime = Time.deltaTime;
            UpdateWind();
            
            (Vector3 velocity, Vector3 lookDir) = CalculateVelocity();
            // The wind blend below mixes velocities, so wind only changes the result on agents
            // that are not immune.
            velocity *= accelerationKd;
            if (!agent.immuneToWind)
            {
                var windForce = CalculateWindForce();
                velocity = (1 - windBlend) * velocity + windBlend * windForce;
            }
            RotateTowards(lookDir);

            // The PID output is applied as an acceleration, so the agent's mass does not affect
            // it.
            var force = velocityController.Update(rb.velocity, velocity, deltaTime);
            rb.AddForce(force, ForceMode.Acceleration);
        }

        private void UpdateWind()
        {
            var time = Time.time;
            var t = time * windCycleRate;
            // windBlend cycles between 0 and maxWindBlend, and windStrength cycles between
            // minWindK and maxWindK.
            windBlend = Mathf.PingPong(time * 0.175f, maxWindBlend);
            windStrength = Mathf.PingPong(time * 0.0875f, maxWindK - minWindK) + minWindK;
            windForces = PingPong(maxWind - minWind, t) + minWind;
        }

        private Vector3 CalculateWindForce()
        {
            // The pull grows with the square of the wind velocity relative to the body: a 2 unit
            // difference at strength 1.5 gives 1.5 * 4 = 6 along the normalized direction.
            var windForce = windForces - rb.velocity;
            var sqrMagnitude = windForce.sqrMagnitude;
            windForce.Normalize();
            return windStrength * sqrMagnitude * windForce;
        }

        protected void RotateTowards(Vector3 dir)
        {
            if (dir == Vector3.zero)
                return;
            
            var currentRot = tr.rotation;
            var dif = Quaternion.LookRotation(dir) * Quaternion.Inverse(currentRot);
            // A quaternion and its negation describe the same rotation, and flipping to w >= 0
            // makes ToAngleAxis return the shorter turn.
            if (dif.w < 0)
                dif = dif.FlipSign();
            
            dif.ToAngleAxis(out var angle, out var axis);

            
            // The desired angular velocity is proportional to the remaining angle: 90° with
            // turningSpeed 5 gives about 7.85 rad/s about the axis.
            if (angle != 0)
                axis *= angle * turningSpeed * Mathf.Deg2Rad;
            else
                axis = Vector3.zero;
            // Drives angular velocity toward the desired value, so spin left over from earlier
            // turns is damped as well.
            rb.AddTorque((axis - rb.angularVelocity) * 6, ForceMode.Acceleration);
        }
        
        private void SetupControllers()
        {
            ComputeMaxForces();
            velocityController = new ThreeAxisPID(Kp, Ki, Kd);
        }

        public void ConfigureVelocityController(float kp, float ki, float kd, bool reset = false)
        {
            velocityController.Kp = kp._xxx();
            velocityController.Ki = ki._xxx();
            velocityController.Kd = kd._xxx();
            if (reset)
                velocityController.Reset();
        }

        private void ComputeMaxForces()
        {
            var meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            if (meshRenderer != null)
            {
                var extents = meshRenderer.bounds.extents;
                // Each axis uses the extents in the other two axes: extents (1, 2, 3) and thrust 1
                // give x = √(4 + 9) ≈ 3.61. Without a SkinnedMeshRenderer the inspector values
                // stay as they are.
                maxForces.x = new Vector2(extents.y, extents.z).magnitude * thrust.x;
                maxForces.y = new Vector2(extents.x, extents.z).magnitude * thrust.y;
                maxForces.z = new Vector2(extents.x, extents.y).magnitude * thrust.z;
            }
        }

        private (Vector3 velocity, Vector3 lookDir) CalculateVelocity()
        {
            var p = tr.position;
            Vector3 _target;
            int count;
            
            // Without path waypoints the stored target becomes the only waypoint, and with no
            // target the agent only turns and asks for zero velocity.
            if (waypoints.Count == 0)
            {
                _target = Target;
                var toTarget = _target - p;
                var lookDir = toTarget.sqrMagnitude > 0.0625f ? toTarget : tr.forward;
                if (!hasTarget)
                    return (Vector3.zero, lookDir);
                    
                waypoints.Add(Target);
            }

            count = waypoints.Count;
            
            // The current position becomes the segment start. count stays 1 here, so the index is
            // forced to 1 and the loop below does not run this step.
            if (count == 1)
                waypoints.Insert(0, p);

            if (currentWaypointIndex >= count)
                currentWaypointIndex = count - 1;
            // Index 0 has no preceding waypoint, so segments always start at index - 1.
            if (currentWaypointIndex < 1)
                currentWaypointIndex = 1;

            while (currentWaypointIndex < count - 1 &&
                   waypoints[currentWaypointIndex].DistanceSquaredXZ(p) < PickNextWaypointDistSq)
            {
                currentWaypointIndex++;
            }
            
            // Uses the position one second ahead at the current velocity, so the look-ahead point
            // leads the motion.
            _target = CalculateTargetPoint(p + rb.velocity, waypoints[currentWaypointIndex - 1], waypoints[currentWaypointIndex]);
            _target.y += targetAltitude * wantsGround;

            var targetDir = _target - p;
            targetDir.Normalize();

            return (targetDir * speed, targetDir);
        }
        
        // https://forum.unity.com/threads/predictive-pursuit-magic-formula.354797/
        protected Vector3 CalculateTargetPoint(Vector3 p, Vector3 _a, Vector3 _b)
        {
            var a = new Vector3(_a.x, p.y, _a.z);
            var b = new Vector3(_b.x, p.y, _b.z);
            float dist = (a - b).magnitude; //   The distance between two waypoints
            if (dist == 0)
                return a;
            
            var t = Mathf.Clamp01(VectorMath.ClosestPointOnLineFactor(a, b, p)); //   Our position "t"-percentage between two waypoints
            var pathPoint = ((b - a) * t + a); //   The "closest" point to the given path
            var dt = (pathPoint - p).magnitude; // the distance from our position to the path point
            // The further the point is from the path, the less it looks ahead. With forwardLook 1,
            // dist 10, t 0.3 and dt 0.4, t2 = 0.06 + 0.3 = 0.36. At dt ≥ forwardLook the target is
            // the closest path point.
            var t2 = Mathf.Clamp(forwardLook - dt, 0, forwardLook) / dist;
            t2 = Mathf.Clamp(t2 + t, 0, 1); //   How far along the length of the path our target is
            // Interpolates the unflattened waypoints, so the target height follows the segment.
            var targetPoint = (_b - _a) * t2 + _a; //   The point of our position "t2"-percentage between the waypoints.
            return targetPoint;
        }

        public void InjectWaypoint(Vector3 waypoint)
        {
            if (path == null)
                return;
            
            // Inserts just after the waypoint being approached. Because waypoints is the same
            // list, the agent goes there next.
            path.vectorPath.Insert(currentWaypointIndex + 1, waypoint);
        }

        public void SetWantsGround(bool value)
        {
            wantsGround = value ? 0 : 1;
        }

        private void OnPathReady(Path p)
        {
            // Claimed before the error check so every branch can release it evenly.
            p.Claim(this);

            if (p.error)
            {
                p.Release(this);
                // State stays RequestingPath, so the agent keeps flying straight at the stored
                // target.
                waypoints.Clear();
                return;
            }
            
            path?.Release(this);
            path = p;
            waypoints = p.vectorPath;
            // CalculateVelocity raises this to 1, the first segment.
            currentWaypointIndex = 0;
            
            // Clears the integral and derivative history so error built up on the previous path
            // does not affect the new one.
            velocityController.Reset();
            state = State.Moving;
        }
    }
}
