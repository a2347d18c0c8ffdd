// Stand-in for Unity's colliders: every shape is an oriented box in world space (a mesh collider is a unit box under its transform).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [NonSerialized] internal readonly int id = ++_lastId;
        private static int _lastId;
        private bool _enabled = true;

        internal Collider() { Physics.Changed(); }

        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        /// <summary>Enabled, on an active object and not destroyed: part of the physics scene.</summary>
        internal bool Live => _enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy && !gameObject.isPrefab;

        /// <summary>The world-space box of this collider; false for shapes that are not boxes (wheels).</summary>
        internal virtual bool TryGetBox(out Obb box)
        {
            box = default;
            return false;
        }

        public virtual Bounds bounds => TryGetBox(out var box) ? box.Bounds : new Bounds(transform.position, Vector3.zero);

        public Vector3 ClosestPoint(Vector3 position) => TryGetBox(out var box) ? box.ClosestPoint(position) : position;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!Live || !TryGetBox(out var box) || !box.Ray(ray.origin, ray.direction, 0f, out var t) || t < 0f || t > maxDistance)
                return false;
            hitInfo = new RaycastHit(this, ray.GetPoint(t), t);
            return true;
        }

        private protected Obb BoxOf(Vector3 localCenter, Vector3 localSize)
        {
            var t = transform;
            var s = t.lossyScale;
            var half = new Vector3(Mathf.Abs(localSize.x * s.x), Mathf.Abs(localSize.y * s.y), Mathf.Abs(localSize.z * s.z)) * .5f;
            return new Obb(t.TransformPoint(localCenter), t.rotation, half);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool TryGetBox(out Obb box)
        {
            box = BoxOf(center, size);
            return true;
        }
    }

    /// <summary>The mesh is a blank placeholder, so the shape is the unit box (-0.5..0.5) under the transform.</summary>
    public class MeshCollider : Collider
    {
        internal override bool TryGetBox(out Obb box)
        {
            box = BoxOf(Vector3.zero, Vector3.one);
            return true;
        }
    }

    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip { get; set; }
        public float extremumValue { get; set; }
        public float asymptoteSlip { get; set; }
        public float asymptoteValue { get; set; }
        public float stiffness { get; set; }
    }

    /// <summary>A raycast suspension: the simulation (Simulation.Wheel) drives it each physics step.</summary>
    public class WheelCollider : Collider
    {
        public float radius { get; set; } = .5f;
        public float suspensionDistance { get; set; } = .3f;
        public float mass { get; set; } = 20f;
        public JointSpring suspensionSpring { get; set; } = new() { spring = 35000f, damper = 4500f, targetPosition = .5f };
        public WheelFrictionCurve forwardFriction { get; set; } =
            new() { extremumSlip = .4f, extremumValue = 1f, asymptoteSlip = .8f, asymptoteValue = .5f, stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction { get; set; } =
            new() { extremumSlip = .2f, extremumValue = 1f, asymptoteSlip = .5f, asymptoteValue = .75f, stiffness = 1f };
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }

        [NonSerialized] internal bool grounded;
        [NonSerialized] internal float rpmNow, spin, hitDistance;

        public bool isGrounded => grounded;
        public float rpm => rpmNow;

        public override Bounds bounds => new(transform.position, Vector3.one * (2f * radius));

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            var t = transform;
            pos = t.position - t.up * (grounded ? hitDistance - radius : suspensionDistance);
            quat = t.rotation * Quaternion.Euler(0f, steerAngle, 0f) * Quaternion.Euler(spin, 0f, 0f);
        }
    }

    /// <summary>An oriented box: centre, unit axes and half extents.</summary>
    internal readonly struct Obb
    {
        internal readonly Vector3 c, h, x, y, z;

        internal Obb(Vector3 center, Quaternion rotation, Vector3 half)
        {
            c = center;
            h = half;
            x = rotation * Vector3.right;
            y = rotation * Vector3.up;
            z = rotation * Vector3.forward;
        }

        internal Vector3 Axis(int i) => i == 0 ? x : i == 1 ? y : z;
        internal float Radius(Vector3 l) => h.x * Mathf.Abs(Vector3.Dot(x, l)) + h.y * Mathf.Abs(Vector3.Dot(y, l)) + h.z * Mathf.Abs(Vector3.Dot(z, l));
        internal Vector3 Local(Vector3 p) => new(Vector3.Dot(p - c, x), Vector3.Dot(p - c, y), Vector3.Dot(p - c, z));
        internal Vector3 World(Vector3 l) => c + x * l.x + y * l.y + z * l.z;
        internal Vector3 Corner(int i) => World(new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));

        internal Bounds Bounds
        {
            get
            {
                var e = new Vector3(Radius(Vector3.right), Radius(Vector3.up), Radius(Vector3.forward));
                return new Bounds(c, 2f * e);
            }
        }

        internal Vector3 ClosestPoint(Vector3 p)
        {
            var l = Local(p);
            return World(new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z)));
        }

        internal bool Contains(Vector3 p, float margin)
        {
            var l = Local(p);
            return Mathf.Abs(l.x) <= h.x + margin && Mathf.Abs(l.y) <= h.y + margin && Mathf.Abs(l.z) <= h.z + margin;
        }

        /// <summary>Slab test against the box grown by <paramref name="grow"/>; t is negative when the origin is inside.</summary>
        internal bool Ray(Vector3 origin, Vector3 dir, float grow, out float t)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            var o = Local(origin);
            t = 0f;
            for (int k = 0; k < 3; k++)
            {
                float d = Vector3.Dot(dir, Axis(k)), e = h[k] + grow;
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (Mathf.Abs(o[k]) > e) return false;
                    continue;
                }
                float t1 = (-e - o[k]) / d, t2 = (e - o[k]) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMax < 0f) return false;
            t = tMin;
            return true;
        }

        /// <summary>Distance from a segment to the box (convex along the segment, so a ternary search finds it).</summary>
        internal float SegmentDistance(Vector3 a, Vector3 b)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (PointDistance(Vector3.Lerp(a, b, m1)) < PointDistance(Vector3.Lerp(a, b, m2))) hi = m2;
                else lo = m1;
            }
            return PointDistance(Vector3.Lerp(a, b, (lo + hi) * .5f));
        }

        internal float PointDistance(Vector3 p) => (p - ClosestPoint(p)).magnitude;

        private static Vector3 SatAxis(in Obb a, in Obb b, int i) =>
            i < 3 ? a.Axis(i) : i < 6 ? b.Axis(i - 3) : Vector3.Cross(a.Axis((i - 6) / 3), b.Axis((i - 6) % 3));

        /// <summary>
        /// Separating-axis test. Returns the largest separation over the 15 axes (negative: the
        /// penetration depth) and that axis as the normal, pointing from b towards a.
        /// </summary>
        internal static float Separation(in Obb a, in Obb b, out Vector3 normal)
        {
            float best = float.NegativeInfinity;
            normal = Vector3.up;
            var d = a.c - b.c;
            for (int i = 0; i < 15; i++)
            {
                var l = SatAxis(a, b, i);
                float len = l.magnitude;
                if (len < 1e-5f) continue;
                l /= len;
                float dl = Vector3.Dot(d, l), s = Mathf.Abs(dl) - a.Radius(l) - b.Radius(l);
                // Face axes are preferred over edge axes of nearly the same depth, for stable resting contacts.
                if (s > best + (i >= 6 ? 1e-3f : 0f))
                {
                    best = s;
                    normal = dl >= 0f ? l : -l;
                }
            }
            return best;
        }

        /// <summary>
        /// Sweeps a along <paramref name="move"/>; t in 0..1 is the fraction of the move at first
        /// contact. Boxes already touching at the start are not hit (a package lifted off the ground).
        /// </summary>
        internal static bool Sweep(in Obb a, Vector3 move, in Obb b, out float t)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            var d = b.c - a.c;
            t = 0f;
            for (int i = 0; i < 15; i++)
            {
                var l = SatAxis(a, b, i);
                float len = l.magnitude;
                if (len < 1e-5f) continue;
                l /= len;
                float r = a.Radius(l) + b.Radius(l), p = Vector3.Dot(d, l), v = Vector3.Dot(move, l);
                if (Mathf.Abs(v) < 1e-9f)
                {
                    if (Mathf.Abs(p) > r) return false;
                    continue;
                }
                float t0 = (p - r) / v, t1 = (p + r) / v;
                if (t0 > t1) (t0, t1) = (t1, t0);
                enter = Mathf.Max(enter, t0);
                exit = Mathf.Min(exit, t1);
                if (enter > exit) return false;
            }
            if (enter < 0f || enter > 1f) return false;
            t = enter;
            return true;
        }
    }
}
