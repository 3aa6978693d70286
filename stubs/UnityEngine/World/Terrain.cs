// Stand-in for Unity's engine (UnityEngine): TerrainData (Unity's resolution and scale conventions, arrays indexed [y, x]), Terrain, SplatPrototype.
using System;

namespace UnityEngine {
    public sealed class TerrainData : Object {
        int m_Res = 33, m_AlphaRes = 512, m_Layers = 1;
        float[,] m_Heights = new float[33, 33];
        float[,,] m_Alpha;
        float m_Min, m_Max;
        SplatPrototype[] m_Splats = new SplatPrototype[0];
        Vector3 m_Size = new Vector3(32, 600, 32);

        public Vector3 size { get => m_Size; set => m_Size = value; }
        public Vector3 heightmapScale => new Vector3(m_Size.x / (m_Res - 1), m_Size.y, m_Size.z / (m_Res - 1));

        // Keeps heightmapScale, so size grows with the resolution; heights start flat.
        public int heightmapResolution {
            get => m_Res;
            // The value is used as given here, while Unity rounds it to a power of two plus one
            // within its allowed range.
            set {
                Vector3 s = heightmapScale;
                m_Res = value;
                m_Heights = new float[value, value];
                m_Min = m_Max = 0;
                m_Size = new Vector3(s.x * (value - 1), m_Size.y, s.z * (value - 1));
            }
        }
        public int heightmapWidth => m_Res;
        public int heightmapHeight => m_Res;

        public int alphamapResolution { get => m_AlphaRes; set { m_AlphaRes = value; m_Alpha = null; } }
        public int alphamapWidth => m_AlphaRes;
        public int alphamapHeight => m_AlphaRes;
        public int alphamapLayers => m_Layers;
        public int baseMapResolution { get; set; } = 1024;
        public int detailResolution { get; private set; }
        public int detailResolutionPerPatch { get; private set; }
        public void SetDetailResolution(int detailResolution, int resolutionPerPatch) {
            this.detailResolution = detailResolution;
            detailResolutionPerPatch = resolutionPerPatch;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights) {
            int h = heights.GetLength(0), w = heights.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + w > m_Res || yBase + h > m_Res) throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + w) + "x" + (yBase + h) + " while map size is " + m_Res + "x" + m_Res);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    m_Heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
            float lo = float.MaxValue, hi = float.MinValue;
            foreach (float v in m_Heights) { if (v < lo) lo = v; if (v > hi) hi = v; }
            m_Min = lo; m_Max = hi;
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height) {
            var r = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    r[y, x] = m_Heights[yBase + y, xBase + x];
            return r;
        }

        // World height (normalised * size.y) at a sample, clamped to the edge.
        public float GetHeight(int x, int y) => m_Heights[Mathf.Clamp(y, 0, m_Res - 1), Mathf.Clamp(x, 0, m_Res - 1)] * m_Size.y;

        // Bilinear height in world units at a point in the terrain's own space.
        internal double Sample(double lx, double lz) {
            double gx = Math.Max(0, Math.Min(m_Res - 1, lx * (m_Res - 1) / m_Size.x));
            double gz = Math.Max(0, Math.Min(m_Res - 1, lz * (m_Res - 1) / m_Size.z));
            int ix = Math.Min((int)gx, m_Res - 2), iz = Math.Min((int)gz, m_Res - 2);
            double fx = gx - ix, fz = gz - iz;
            float[,] h = m_Heights;
            double a = h[iz, ix] + (h[iz, ix + 1] - h[iz, ix]) * fx;
            double b = h[iz + 1, ix] + (h[iz + 1, ix + 1] - h[iz + 1, ix]) * fx;
            return (a + (b - a) * fz) * m_Size.y;
        }
        internal void HeightRange(out double lo, out double hi) { lo = m_Min * m_Size.y; hi = m_Max * m_Size.y; }

        public SplatPrototype[] splatPrototypes {
            get => m_Splats;
            set { m_Splats = value ?? new SplatPrototype[0]; m_Layers = Math.Max(1, m_Splats.Length); m_Alpha = null; }
        }

        float[,,] Alpha => m_Alpha ??= new float[m_AlphaRes, m_AlphaRes, m_Layers];

        public void SetAlphamaps(int x, int y, float[,,] map) {
            int h = map.GetLength(0), w = map.GetLength(1), l = map.GetLength(2);
            if (l != m_Layers) throw new ArgumentException("Float array size wrong (layers should be " + m_Layers + ")");
            float[,,] a = Alpha;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                    for (int k = 0; k < l; k++)
                        a[y + j, x + i, k] = map[j, i, k];
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height) {
            float[,,] a = Alpha, r = new float[height, width, m_Layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int k = 0; k < m_Layers; k++)
                        r[j, i, k] = a[y + j, x + i, k];
            return r;
        }
    }

    public sealed class SplatPrototype {
        public Texture2D texture { get; set; }
        public Texture2D normalMap { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15, 15);
        public Vector2 tileOffset { get; set; } = Vector2.zero;
    }

    public class Terrain : Behaviour {
        public enum MaterialType { BuiltInStandard, BuiltInLegacyDiffuse, BuiltInLegacySpecular, Custom }

        public TerrainData terrainData { get; set; }
        public MaterialType materialType { get; set; } = MaterialType.BuiltInStandard;
        public Material materialTemplate { get; set; }
        public bool castShadows { get; set; } = true;
    }
}
