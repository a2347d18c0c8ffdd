// Stand-in for Unity's physics queries: rays, sphere casts and overlaps against the colliders' world boxes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>
    /// This hit carries only the collider, point and distance. Unity's RaycastHit also reports the
    /// surface normal.
    /// </summary>
    public struct RaycastHit
    {
        private Collider _collider;

        internal RaycastHit(Collider collider, Vector3 point, float distance)
        {
            _collider = collider;
            this.point = point;
            this.distance = distance;
        }

        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider => _collider;
        public Rigidbody rigidbody => _collider != null ? _collider.attachedRigidbody : null;
        /// <summary>The hit body's transform, or the collider's when it has no body (as in Unity).</summary>
        public Transform transform => _collider == null ? null : rigidbody != null ? rigidbody.transform : _collider.transform;
    }

    public static class Physics
    {
        private static readonly List<(Collider c, Rigidbody rb)> AllColliders = new();
        private static readonly List<Rigidbody> AllBodies = new();
        private static readonly List<(Collider c, Obb box)> StaticBoxes = new();
        private static readonly HashSet<(Collider, Collider)> Ignored = new();
        private static bool _listsStale = true, _staticStale = true;

#pragma warning disable CA2255 // the engine's own hook-up
        [ModuleInitializer]
        internal static void Hook()
        {
            Engine.FrameStarted += SyncTransforms;
            Engine.Resetting += () =>
            {
                Ignored.Clear();
                Changed();
            };
        }

        /// <summary>A collider or body was made: the scene lists are rebuilt before the next use.</summary>
        internal static void Changed() => _listsStale = _staticStale = true;

        /// <summary>Static collider poses are cached between syncs; bodies are always read live.</summary>
        public static void SyncTransforms() => _staticStale = true;

        private static void RefreshLists()
        {
            if (!_listsStale) return;
            _listsStale = false;
            AllColliders.Clear();
            AllBodies.Clear();
            foreach (var go in Engine.AllObjects())
            foreach (var c in go.components)
                if (c is Collider col) AllColliders.Add((col, col.attachedRigidbody));
                else if (c is Rigidbody rb) AllBodies.Add(rb);
        }

        internal static List<Rigidbody> Bodies()
        {
            RefreshLists();
            AllBodies.RemoveAll(b => b.destroyed);
            return AllBodies;
        }

        /// <summary>Every collider of the loaded scenes with its body (null for a static one).</summary>
        internal static List<(Collider c, Rigidbody rb)> Colliders()
        {
            RefreshLists();
            AllColliders.RemoveAll(e => e.c.destroyed);
            return AllColliders;
        }

        /// <summary>Every live box collider with its world box.</summary>
        internal static IEnumerable<(Collider c, Obb box)> Boxes()
        {
            if (_staticStale || _listsStale)
            {
                _staticStale = false;
                StaticBoxes.Clear();
                foreach (var (c, rb) in Colliders())
                    if (rb is null && c.TryGetBox(out var box)) StaticBoxes.Add((c, box));
            }
            foreach (var entry in StaticBoxes)
                if (entry.c.Live) yield return entry;
            foreach (var (c, rb) in AllColliders)
                if (rb is not null && c.Live && c.TryGetBox(out var box)) yield return (c, box);
        }

        /// <summary>
        /// UseGlobal is treated as Collide, so triggers are hit unless Ignore is passed. This
        /// matches Unity only while Physics.queriesHitTriggers keeps its default of true, since
        /// there is no global setting here.
        /// </summary>
        private static IEnumerable<(Collider c, Obb box)> Query(int layerMask, QueryTriggerInteraction q) =>
            Boxes().Where(e => (layerMask & (1 << e.c.gameObject.layer)) != 0 && !(e.c.isTrigger && q == QueryTriggerInteraction.Ignore));

        internal static (Collider, Collider) Pair(Collider a, Collider b) => a.id < b.id ? (a, b) : (b, a);
        internal static bool IsIgnored(Collider a, Collider b) => Ignored.Count > 0 && Ignored.Contains(Pair(a, b));

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) Ignored.Add(Pair(collider1, collider2));
            else Ignored.Remove(Pair(collider1, collider2));
        }

        /// <summary>Like Unity, a ray starting inside a collider does not hit it.</summary>
        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (var (_, box) in Query(layerMask, queryTriggerInteraction))
                if (box.Ray(ray.origin, ray.direction, 0f, out var t) && t >= 0f && t <= maxDistance) return true;
            return false;
        }

        /// <summary>Boxes are grown by the radius. A collider the sphere starts in is hit at distance 0.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var (c, box) in Query(layerMask, queryTriggerInteraction))
            {
                if (!box.Ray(origin, direction, radius, out var t) || t > maxDistance) continue;
                t = Mathf.Max(0f, t);
                // For a collider the sphere already overlaps at the start, t is clamped to 0 and
                // the point is the box's closest point to the origin. Unity instead returns the
                // zero vector as the point for such hits.
                hits.Add(new RaycastHit(c, box.ClosestPoint(origin + direction * t), t));
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Query(layerMask, queryTriggerInteraction).Where(e => e.box.PointDistance(position) <= radius).Select(e => e.c).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var c in OverlapSphere(position, radius, layerMask, queryTriggerInteraction))
            {
                if (n == results.Length) break;
                results[n++] = c;
            }
            return n;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var query = new Obb(center, orientation, halfExtents);
            return Query(layerMask, queryTriggerInteraction).Where(e => Obb.Separation(query, e.box, out _) <= 0f).Select(e => e.c).ToArray();
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Query(layerMask, queryTriggerInteraction).Where(e => e.box.SegmentDistance(point0, point1) <= radius).Select(e => e.c).ToArray();

        /// <summary>Sweeps each of the body's boxes; hits on its own colliders are left out.</summary>
        internal static RaycastHit[] Sweep(Rigidbody body, Vector3 direction, float maxDistance, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            var move = direction.normalized * maxDistance;
            var own = Boxes().Where(e => e.c.attachedRigidbody == body && !e.c.isTrigger).ToList();
            foreach (var (c, box) in Query(~0, q))
            {
                if (c.attachedRigidbody == body) continue;
                float best = float.PositiveInfinity;
                Obb hitBox = default;
                foreach (var (_, mine) in own)
                    if (Obb.Sweep(mine, move, box, out var t) && t < best)
                    {
                        best = t;
                        hitBox = mine;
                    }
                if (best <= 1f) hits.Add(new RaycastHit(c, box.ClosestPoint(hitBox.c + move * best), best * maxDistance));
            }
            return hits.ToArray();
        }
    }
}
