using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits a simple polygon of either winding into triangles by ear clipping. Triangles are indices
/// into the given points, three a triangle, each counter-clockwise in x, y. Repeated points are
/// skipped.
/// </summary>
public class Triangulator
{
    private Vector2[] points;

    public Triangulator(Vector2[] points)
    {
        this.points = points;
    }

    public int[] Triangulate()
    {
        List<int> triangles = new List<int>();
        List<int> v = new List<int>();
        for (int i = 0; i < points.Length; i++) {
            if (v.Count == 0 || !Same(i, v[v.Count - 1])) {
                v.Add(i);
            }
        }
        while (v.Count > 1 && Same(v[0], v[v.Count - 1])) {
            v.RemoveAt(v.Count - 1);
        }
        if (v.Count < 3) {
            return triangles.ToArray();
        }

        double area = 0;
        for (int i = 0; i < v.Count; i++) {
            Vector2 p = points[v[i]], q = points[v[(i + 1) % v.Count]];
            area += (double) p.x * q.y - (double) q.x * p.y;
        }
        if (area < 0) {
            v.Reverse();
        }

        int k = 0, misses = 0;
        while (v.Count > 3) {
            int n = v.Count;
            int a = v[(k + n - 1) % n], b = v[k], c = v[(k + 1) % n];
            double turn = Cross(a, b, c, b);
            if (turn > 0 && IsEmpty(a, b, c, v)) {
                triangles.Add(a);
                triangles.Add(b);
                triangles.Add(c);
                v.RemoveAt(k);
                misses = 0;
            } else if (misses >= n && turn == 0) {
                // No ear is left but this corner is flat: dropping it loses no area.
                v.RemoveAt(k);
                misses = 0;
            } else if (misses >= 2 * n) {
                break;
            } else {
                k++;
                misses++;
            }
            k %= v.Count;
        }
        // The last triangle; a fan over what is left if no ear could be found.
        for (int i = 1; i < v.Count - 1; i++) {
            triangles.Add(v[0]);
            triangles.Add(v[i]);
            triangles.Add(v[i + 1]);
        }
        return triangles.ToArray();
    }

    private bool Same(int i, int j)
    {
        return points[i].x == points[j].x && points[i].y == points[j].y;
    }

    // Cross product of (b - a) and (p - c).
    private double Cross(int a, int b, int p, int c)
    {
        return ((double) points[b].x - points[a].x) * ((double) points[p].y - points[c].y)
            - ((double) points[b].y - points[a].y) * ((double) points[p].x - points[c].x);
    }

    private bool IsEmpty(int a, int b, int c, List<int> v)
    {
        foreach (int p in v) {
            if (Same(p, a) || Same(p, b) || Same(p, c)) {
                continue;
            }
            if (Cross(a, b, p, a) >= 0 && Cross(b, c, p, b) >= 0 && Cross(c, a, p, c) >= 0) {
                return false;
            }
        }
        return true;
    }
}
