// Stand-in for the Unity engine: Bounds, Ray, RaycastHit, Collider, BoxCollider and Physics.Raycast over boxes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An axis-aligned box.
    /// </summary>
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public override string ToString() => "Center: " + center + ", Extents: " + extents;

        /// <summary>
        /// The box around the given points.
        /// </summary>
        internal static Bounds Around(IList<Vector3> points)
        {
            if (points.Count == 0)
            {
                return new Bounds();
            }
            Vector3 lo = points[0], hi = points[0];
            foreach (Vector3 p in points)
            {
                lo = Vector3.Min(lo, p);
                hi = Vector3.Max(hi, p);
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        /// <summary>
        /// True when the two boxes share a volume (touching faces do not count).
        /// </summary>
        internal bool Overlaps(Bounds o)
        {
            Vector3 a = min, b = max, c = o.min, d = o.max;
            return a.x < d.x && c.x < b.x && a.y < d.y && c.y < b.y && a.z < d.z && c.z < b.z;
        }

        internal bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }
    }

    /// <summary>
    /// A half-line from origin along a unit direction.
    /// </summary>
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    /// <summary>
    /// What a ray hit.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    /// <summary>
    /// A solid or trigger volume of an object.
    /// </summary>
    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }

        /// <summary>
        /// The world box around the collider.
        /// </summary>
        public abstract Bounds bounds { get; }
    }

    /// <summary>
    /// A box collider: a box of the given size around center, in the object's local space.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var corners = new Vector3[8];
                Vector3 e = size * 0.5f;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    corners[i] = transform.TransformPoint(center + corner);
                }
                return Bounds.Around(corners);
            }
        }
    }

    /// <summary>
    /// Ray queries against the colliders in play.
    /// </summary>
    public static class Physics
    {
        /// <summary>
        /// The nearest active non-trigger collider along the ray within maxDistance, leaving out any collider whose
        /// box holds the ray's origin.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (GameObject go in Engine.objects)
            {
                if (!Engine.Live(go))
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c is Collider col && !col.isTrigger && Hit(ray, col.bounds, maxDistance, out float t) && t < best)
                    {
                        best = t;
                        hitInfo = new RaycastHit { collider = col, point = ray.origin + ray.direction * t, distance = t };
                    }
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>
        /// Slab test: the distance at which the ray enters the box, if it does within maxDistance.
        /// </summary>
        private static bool Hit(Ray ray, Bounds box, float maxDistance, out float enter)
        {
            enter = 0;
            if (box.Contains(ray.origin))
            {
                return false;
            }
            float far = maxDistance;
            Vector3 lo = box.min, hi = box.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis], d = ray.direction[axis];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo[axis] || o > hi[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[axis] - o) / d, t2 = (hi[axis] - o) / d;
                enter = Math.Max(enter, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (enter > far)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
