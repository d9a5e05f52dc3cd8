// Stand-in for the Unity engine (not served by any registry): plain rigid-body physics.
// Spheres, capsules and meshes collide as the sphere around them, boxes as boxes; triggers are
// seen by Linecast and stop nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum CollisionDetectionMode { Discrete, Continuous }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        [NonSerialized] internal bool sleeping;
        [NonSerialized] internal Vector3 pendingVelocity;
        [NonSerialized] internal Vector3 pendingAngular;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public bool IsSleeping() => sleeping;

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: pendingVelocity += force * (Time.fixedDeltaTime / mass); break;
                case ForceMode.Acceleration: pendingVelocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: pendingVelocity += force / mass; break;
                default: pendingVelocity += force; break;
            }
        }

        public void AddRelativeForce(Vector3 force) { AddForce(transform.TransformDirection(force)); }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            sleeping = false;
            // inertia of a unit sphere of this mass
            float inertia = 0.4f * mass;
            // Unity takes the inertia from the body's inertia tensor, which it derives from the
            // colliders, and its Acceleration and VelocityChange modes ignore mass. Here every
            // body uses 0.4 × mass, and every mode except Impulse is scaled by fixedDeltaTime over
            // that inertia.
            pendingAngular += mode == ForceMode.Impulse ? torque / inertia : torque * (Time.fixedDeltaTime / inertia);
        }

        public void Sleep()
        {
            sleeping = true;
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
        }

        public void WakeUp() { sleeping = false; }

        internal bool Moves => !destroyed && !isKinematic && !sleeping && gameObject.activeInHierarchy;

        internal void Integrate(float dt)
        {
            velocity += pendingVelocity;
            if (useGravity)
            {
                velocity += Physics.gravity * dt;
            }
            velocity *= 1f / (1f + drag * dt);
            transform.position += velocity * dt;
            angularVelocity = Vector3.ClampMagnitude((angularVelocity + pendingAngular) * (1f / (1f + angularDrag * dt)), 7f);
            float speed = angularVelocity.magnitude;
            if (speed > 1E-04f)
            {
                transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
            }
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>
        /// This looks only on the collider's own GameObject. Unity's attachedRigidbody also finds a
        /// Rigidbody on a parent.
        /// </summary>
        public Rigidbody attachedRigidbody => gameObject.GetComponent<Rigidbody>();

        internal bool Active => !destroyed && enabled && gameObject.activeInHierarchy;

        internal Vector3 WorldCenter => transform.position;

        internal float ScaleMax
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        /// <summary>The radius of the sphere this collider is treated as; boxes return a negative value.</summary>
        internal abstract float WorldRadius { get; }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override float WorldRadius => radius * ScaleMax;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        internal override float WorldRadius => Math.Max(radius, height * 0.5f) * ScaleMax;
    }

    /// <summary>Collides as the sphere of <c>radius</c> (a stand-in field) around the mesh.</summary>
    public class MeshCollider : Collider
    {
        public float radius = 0.5f;
        internal override float WorldRadius => radius * ScaleMax;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override float WorldRadius => -1f;

        /// <summary>The closest point of the box to p, and whether p is inside (then the way out and its depth).</summary>
        internal Vector3 Closest(Vector3 p, out bool inside, out Vector3 outNormal, out float depth)
        {
            Vector3 local = transform.InverseTransformPoint(p);
            Vector3 half = size * 0.5f;
            Vector3 c = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            inside = c == local;
            outNormal = Vector3.up;
            depth = 0f;
            if (inside)
            {
                Vector3 s = transform.lossyScale;
                float[] gaps = { (half.x - Math.Abs(local.x)) * Math.Abs(s.x), (half.y - Math.Abs(local.y)) * Math.Abs(s.y), (half.z - Math.Abs(local.z)) * Math.Abs(s.z) };
                int axis = gaps[0] < gaps[1] ? (gaps[0] < gaps[2] ? 0 : 2) : (gaps[1] < gaps[2] ? 1 : 2);
                Vector3 n = axis == 0 ? new Vector3(Mathf.Sign(local.x), 0f, 0f) : axis == 1 ? new Vector3(0f, Mathf.Sign(local.y), 0f) : new Vector3(0f, 0f, Mathf.Sign(local.z));
                outNormal = transform.TransformDirection(n).normalized;
                depth = gaps[axis];
            }
            return transform.TransformPoint(c);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        /// <summary>
        /// This is always the collider's transform. Unity gives the hit Rigidbody's transform when
        /// there is one.
        /// </summary>
        public Transform transform => collider?.transform;
    }

    public class Collision
    {
        /// <summary>
        /// Only the other GameObject is filled in. Unity's Collision also carries the contacts, the
        /// relative velocity, the collider and the rigidbody.
        /// </summary>
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public const int DefaultRaycastLayers = ~4;
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Clear()
        {
            ignored.Clear();
            touching.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((a, b));
                ignored.Add((b, a));
            }
            else
            {
                ignored.Remove((a, b));
                ignored.Remove((b, a));
            }
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) => Linecast(start, end, out _, layerMask);

        /// <summary>The nearest enabled collider on a layer in the mask that the segment enters.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            float length = Vector3.Distance(start, end);
            float best = float.MaxValue;
            foreach (Collider c in Engine.colliders)
            {
                if (!c.Active || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (Intersect(c, start, end, out float t, out Vector3 normal) && t * length < best)
                {
                    best = t * length;
                    hitInfo = new RaycastHit { point = Vector3.LerpUnclamped(start, end, t), normal = normal, distance = best, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Where along the segment (0..1) it enters c; a segment starting inside misses.</summary>
        static bool Intersect(Collider c, Vector3 start, Vector3 end, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.up;
            if (c is BoxCollider box)
            {
                Vector3 a = box.transform.InverseTransformPoint(start);
                Vector3 b = box.transform.InverseTransformPoint(end);
                Vector3 half = box.size * 0.5f;
                float tMin = 0f, tMax = 1f;
                int axis = -1;
                float[] pa = { a.x, a.y, a.z }, pb = { b.x, b.y, b.z }, h = { half.x, half.y, half.z };
                for (int i = 0; i < 3; i++)
                {
                    float d = pb[i] - pa[i];
                    if (Math.Abs(d) < 1E-08f)
                    {
                        if (pa[i] < -h[i] || pa[i] > h[i])
                        {
                            return false;
                        }
                        continue;
                    }
                    float t0 = (-h[i] - pa[i]) / d, t1 = (h[i] - pa[i]) / d;
                    if (t0 > t1)
                    {
                        (t0, t1) = (t1, t0);
                    }
                    if (t0 > tMin)
                    {
                        tMin = t0;
                        axis = i;
                    }
                    tMax = Math.Min(tMax, t1);
                    if (tMin > tMax)
                    {
                        return false;
                    }
                }
                if (axis < 0)
                {
                    return false;
                }
                float sign = pb[axis] - pa[axis] > 0f ? -1f : 1f;
                Vector3 n = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
                normal = box.transform.TransformDirection(n).normalized;
                t = tMin;
                return true;
            }
            Vector3 centre = c.WorldCenter;
            float r = c.WorldRadius;
            Vector3 dir = end - start;
            Vector3 m = start - centre;
            float qa = Vector3.Dot(dir, dir), qb = Vector3.Dot(m, dir), qc = Vector3.Dot(m, m) - r * r;
            if (qc <= 0f || qa < 1E-12f)
            {
                return false;
            }
            float disc = qb * qb - qa * qc;
            if (disc < 0f)
            {
                return false;
            }
            t = (-qb - (float)Math.Sqrt(disc)) / qa;
            if (t < 0f || t > 1f)
            {
                return false;
            }
            normal = (start + dir * t - centre).normalized;
            return true;
        }

        /// <summary>One fixed step: forces, gravity, drag and motion, then contacts and OnCollisionEnter.</summary>
        internal static void Step(float dt)
        {
            List<Rigidbody> moving = new List<Rigidbody>();
            foreach (Rigidbody body in Engine.bodies)
            {
                if (body.Moves)
                {
                    body.Integrate(dt);
                    moving.Add(body);
                }
                body.pendingVelocity = Vector3.zero;
                body.pendingAngular = Vector3.zero;
            }
            HashSet<(Collider, Collider)> nowTouching = new HashSet<(Collider, Collider)>();
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            Collider[] all = Engine.colliders.ToArray();
            foreach (Rigidbody body in moving)
            {
                foreach (Collider mine in all)
                {
                    // Box colliders on a moving body are skipped, so they push against nothing,
                    // whereas in Unity they collide like any other shape. Triggers are skipped
                    // too, and no OnTriggerEnter is ever sent.
                    if (mine.gameObject != body.gameObject || !mine.Active || mine.isTrigger || mine.WorldRadius < 0f)
                    {
                        continue;
                    }
                    foreach (Collider other in all)
                    {
                        if (other.gameObject == body.gameObject || !other.Active || other.isTrigger || ignored.Contains((mine, other)))
                        {
                            continue;
                        }
                        Rigidbody otherBody = other.attachedRigidbody;
                        bool otherMoves = otherBody != null && otherBody.Moves;
                        if (otherMoves && other.WorldRadius >= 0f && moving.IndexOf(otherBody) < moving.IndexOf(body))
                        {
                            continue;
                        }
                        if (Resolve(body, mine, other, otherMoves ? otherBody : null))
                        {
                            (Collider, Collider) key = (mine, other);
                            nowTouching.Add(key);
                            nowTouching.Add((other, mine));
                            if (!touching.Contains(key))
                            {
                                entered.Add(key);
                            }
                        }
                    }
                }
            }
            touching = nowTouching;
            foreach ((Collider a, Collider b) in entered)
            {
                SendCollision(a, b);
                SendCollision(b, a);
            }
        }

        static bool Resolve(Rigidbody body, Collider mine, Collider other, Rigidbody otherBody)
        {
            Vector3 p = mine.WorldCenter;
            float r = mine.WorldRadius;
            Vector3 n;
            float overlap;
            if (other is BoxCollider box)
            {
                Vector3 q = box.Closest(p, out bool inside, out Vector3 outNormal, out float depth);
                if (inside)
                {
                    n = outNormal;
                    overlap = r + depth;
                }
                else
                {
                    Vector3 d = p - q;
                    n = d.normalized;
                    overlap = r - d.magnitude;
                }
            }
            else
            {
                Vector3 d = p - other.WorldCenter;
                float dist = d.magnitude;
                n = dist > 1E-05f ? d / dist : Vector3.up;
                overlap = r + other.WorldRadius - dist;
            }
            if (overlap <= -0.01f)
            {
                return false;
            }
            if (overlap > 0f)
            {
                float share = otherBody == null ? 1f : otherBody.mass / (body.mass + otherBody.mass);
                body.transform.position += n * (overlap * share);
                body.velocity -= n * Math.Min(0f, Vector3.Dot(body.velocity, n));
                if (otherBody != null)
                {
                    otherBody.transform.position -= n * (overlap * (1f - share));
                    otherBody.velocity -= n * Math.Max(0f, Vector3.Dot(otherBody.velocity, n));
                }
            }
            return true;
        }

        static void SendCollision(Collider to, Collider from)
        {
            if (to.destroyed || from.destroyed)
            {
                return;
            }
            Collision collision = new Collision { gameObject = from.gameObject };
            foreach (Component c in to.gameObject.components.ToArray())
            {
                // Disabled scripts are skipped here, while Unity sends collision messages to
                // disabled MonoBehaviours as well.
                if (c is MonoBehaviour b && b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    Engine.Send(b, "OnCollisionEnter", collision);
                }
            }
        }
    }
}
