// Stand-in for Unity's engine (UnityEngine): Physics.Raycast against terrain height fields and box colliders.
using System;

namespace UnityEngine {
    public static class Physics {
        public const int DefaultRaycastLayers = ~4;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        // The nearest hit among enabled colliders of active objects on the mask's layers.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
            hitInfo = default;
            if (ray.direction == Vector3.zero) return false;
            Collider best = null;
            float bestD = maxDistance;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && ((layerMask >> c.gameObject.layer) & 1) != 0 && c.Cast(ray, bestD, out float d) && d <= bestD) {
                    best = c; bestD = d;
                }
            if (best == null) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(bestD), distance = bestD, collider = best };
            return true;
        }

        // Narrows [t0, t1] to where o + t * d lies within [min, max].
        internal static bool Slab(double o, double d, double min, double max, ref double t0, ref double t1) {
            if (Math.Abs(d) < 1e-12) return o >= min && o <= max;
            double a = (min - o) / d, b = (max - o) / d;
            if (a > b) { double s = a; a = b; b = s; }
            if (a > t0) t0 = a;
            if (b < t1) t1 = b;
            return t0 <= t1;
        }
    }

    public abstract class Collider : Component {
        public bool enabled { get; set; } = true;
        internal abstract bool Cast(Ray ray, float maxDistance, out float distance);
    }

    // A box (center, size) in its object's space, scaled by lossyScale; size y 0 makes a flat plane.
    public class BoxCollider : Collider {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Cast(Ray ray, float maxDistance, out float distance) {
            distance = 0;
            Transform t = transform;
            Quaternion inv = Quaternion.Inverse(t.rotation);
            Vector3 o = inv * (ray.origin - t.position), d = inv * ray.direction, s = t.lossyScale;
            Vector3 c = Vector3.Scale(center, s), e = Vector3.Scale(size, s) * 0.5f;
            double t0 = double.NegativeInfinity, t1 = double.PositiveInfinity;
            if (!Physics.Slab(o.x, d.x, c.x - Math.Abs(e.x), c.x + Math.Abs(e.x), ref t0, ref t1)
                || !Physics.Slab(o.y, d.y, c.y - Math.Abs(e.y), c.y + Math.Abs(e.y), ref t0, ref t1)
                || !Physics.Slab(o.z, d.z, c.z - Math.Abs(e.z), c.z + Math.Abs(e.z), ref t0, ref t1)
                || t0 < 0 || t0 > maxDistance) return false;
            distance = (float)t0;
            return true;
        }
    }

    // The height field of terrainData at its object's position (rotation and scale ignored, as Unity's terrain).
    public class TerrainCollider : Collider {
        public TerrainData terrainData { get; set; }

        /// <summary>
        /// Hits are found on a bilinear surface by marching in half-cell steps and then bisecting,
        /// so points can differ slightly from Unity's, whose terrain collider is built from two
        /// triangles per cell.
        /// </summary>
        internal override bool Cast(Ray ray, float maxDistance, out float distance) {
            distance = 0;
            TerrainData td = terrainData;
            if (td == null) return false;
            Vector3 p = transform.position, sz = td.size;
            double ox = ray.origin.x - p.x, oy = ray.origin.y - p.y, oz = ray.origin.z - p.z;
            double dx = ray.direction.x, dy = ray.direction.y, dz = ray.direction.z;
            if (ox < 0 && dx <= 0 || oz < 0 && dz <= 0 || ox > sz.x && dx >= 0 || oz > sz.z && dz >= 0) return false;
            if (dx == 0 && dz == 0) {
                if (dy >= 0) return false;
                double h = td.Sample(ox, oz), tv = (oy - h) / -dy;
                if (tv < 0 || tv > maxDistance) return false;
                distance = (float)tv;
                return true;
            }
            td.HeightRange(out double lo, out double hi);
            double m = 0.01 + 1e-4 * Math.Abs(hi), t0 = 0, t1 = maxDistance;
            if (!Physics.Slab(ox, dx, 0, sz.x, ref t0, ref t1) || !Physics.Slab(oy, dy, lo - m, hi + m, ref t0, ref t1)
                || !Physics.Slab(oz, dz, 0, sz.z, ref t0, ref t1)) return false;
            Vector3 sc = td.heightmapScale;
            double step = 0.5 * Math.Min(sc.x, sc.z) / Math.Sqrt(dx * dx + dz * dz);
            double pt = t0, pf = oy + dy * t0 - td.Sample(ox + dx * t0, oz + dz * t0);
            while (pt < t1) {
                double t = Math.Min(pt + step, t1);
                double f = oy + dy * t - td.Sample(ox + dx * t, oz + dz * t);
                if (pf > 0 && f <= 0) {
                    double a = pt, b = t;
                    for (int i = 0; i < 40; i++) {
                        double mid = (a + b) * 0.5;
                        if (oy + dy * mid - td.Sample(ox + dx * mid, oz + dz * mid) > 0) a = mid; else b = mid;
                    }
                    distance = (float)b;
                    return true;
                }
                pt = t; pf = f;
            }
            return false;
        }
    }
}
