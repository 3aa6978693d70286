// Stand-in for Vectrosity (the line renderer): a line's points, per-segment colours and widths and
// its GameObject. Drawing is only recorded (drawCount, isAutoDrawing); nothing is rendered.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity {
    public enum LineType { Continuous, Discrete, Points }
    public enum Joins { Fill, Weld, None }

    public class VectorLine {
        readonly GameObject obj;
        readonly LineType lineType;
        readonly List<Color32> colors = new List<Color32>();
        readonly List<float> widths = new List<float>();
        Color32 fillColor = new Color32(255, 255, 255, 255);
        float fillWidth;
        bool isActive = true;
        /// <summary>
        /// Only stored in this stub; in Vectrosity it sets how the line's texture repeats along the
        /// line.
        /// </summary>
        public float textureScale;
        public int drawCount;       // stand-in only: Draw3D calls on an active line
        public bool isAutoDrawing;  // stand-in only: Draw3DAuto was called

        /// <summary>
        /// This stub ignores the texture and joins arguments, while Vectrosity draws the line with
        /// the given texture and uses joins to shape where segments meet.
        /// </summary>
        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins) {
            obj = new GameObject(name, typeof(RectTransform));
            points3 = points;
            fillWidth = width;
            this.lineType = lineType;
        }

        public string name { get => obj.name; set => obj.name = value; }
        public List<Vector3> points3 { get; set; }
        public RectTransform rectTransform => (RectTransform)obj.transform;
        public bool active { get => isActive; set { isActive = value; obj.SetActive(value); } }

        int SegmentCount => lineType == LineType.Points ? points3.Count
            : lineType == LineType.Discrete ? points3.Count / 2 : Mathf.Max(points3.Count - 1, 0);

        void Fit() {
            int n = SegmentCount;
            if (colors.Count > n) colors.RemoveRange(n, colors.Count - n);
            if (widths.Count > n) widths.RemoveRange(n, widths.Count - n);
            while (colors.Count < n) colors.Add(fillColor);
            while (widths.Count < n) widths.Add(fillWidth);
        }

        public void SetColor(Color32 color) { fillColor = color; colors.Clear(); }
        public Color32 GetColor(int index) { Fit(); return colors[index]; }
        public void SetWidth(float width) { fillWidth = width; widths.Clear(); }
        public float GetWidth(int index) { Fit(); return widths[index]; }

        // Uniform Catmull-Rom through the points, the end points doubled; segments + 1 samples.
        public void MakeSpline(Vector3[] points, int segments) {
            int n = points.Length;
            if (n < 2) { Debug.LogError("VectorLine.MakeSpline needs at least 2 points"); return; }
            points3.Clear();
            for (int i = 0; i <= segments; i++) {
                float t = (float)(i * (n - 1)) / segments;
                int k = Mathf.Min((int)t, n - 2);
                float u = t - k;
                Vector3 p0 = points[Mathf.Max(k - 1, 0)], p1 = points[k], p2 = points[k + 1], p3 = points[Mathf.Min(k + 2, n - 1)];
                points3.Add(0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u)
                    + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u)));
            }
        }

        public void Draw3D() { if (isActive) drawCount++; }
        public void Draw3DAuto() { isAutoDrawing = true; Draw3D(); }

        public static void Destroy(List<VectorLine> lines) {
            foreach (VectorLine line in lines) Object.Destroy(line.obj);
        }
    }
}
