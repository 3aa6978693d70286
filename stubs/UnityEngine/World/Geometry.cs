// Stand-in for Unity's engine (UnityEngine): Rect, Bounds, Plane, Ray, RaycastHit and GeometryUtility (frustum planes, AABB test).
using System;

namespace UnityEngine {
    public struct Rect {
        float m_X, m_Y, m_W, m_H;
        public Rect(float x, float y, float width, float height) { m_X = x; m_Y = y; m_W = width; m_H = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public float x { get => m_X; set => m_X = value; }
        public float y { get => m_Y; set => m_Y = value; }
        public float width { get => m_W; set => m_W = value; }
        public float height { get => m_H; set => m_H = value; }
        public Vector2 position { get => new Vector2(m_X, m_Y); set { m_X = value.x; m_Y = value.y; } }
        public Vector2 size { get => new Vector2(m_W, m_H); set { m_W = value.x; m_H = value.y; } }
        /// <summary>
        /// These take the smaller and larger edge, so a negative width or height still gives a
        /// forward range; Unity's xMin is always x and its xMax always x + width.
        /// </summary>
        public float xMin => Math.Min(m_X, m_X + m_W);
        public float xMax => Math.Max(m_X, m_X + m_W);
        public float yMin => Math.Min(m_Y, m_Y + m_H);
        public float yMax => Math.Max(m_Y, m_Y + m_H);

        public bool Overlaps(Rect o) => o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;
    }

    public struct Bounds {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get => extents * 2; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
    }

    public struct Plane {
        public Vector3 normal;
        public float distance;
        public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(normal, p) + distance;
    }

    public struct Ray {
        Vector3 m_Origin, m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
    }

    public struct RaycastHit {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class GeometryUtility {
        // Order as Unity: left, right, bottom, top, near, far; normals point inwards.
        public static Plane[] CalculateFrustumPlanes(Camera camera) {
            Transform t = camera.transform;
            Quaternion r = t.rotation;
            Vector3 c = t.position, f = r * Vector3.forward;
            float ty = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), tx = ty * camera.aspect;
            return new[] {
                new Plane(r * new Vector3(1, 0, tx), c), new Plane(r * new Vector3(-1, 0, tx), c),
                new Plane(r * new Vector3(0, 1, ty), c), new Plane(r * new Vector3(0, -1, ty), c),
                new Plane(f, c + f * camera.nearClipPlane), new Plane(-f, c + f * camera.farClipPlane)
            };
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane p in planes) {
                Vector3 n = p.normal;
                Vector3 v = new Vector3(c.x + (n.x >= 0 ? e.x : -e.x), c.y + (n.y >= 0 ? e.y : -e.y), c.z + (n.z >= 0 ? e.z : -e.z));
                if (p.GetDistanceToPoint(v) < 0) return false;
            }
            return true;
        }
    }
}
