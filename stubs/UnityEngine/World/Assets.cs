// Stand-in for Unity's engine (UnityEngine): plain assets and renderers (Texture, Texture2D, Sprite, Material, Font, Mesh,
// MeshFilter, Renderer, MeshRenderer, TextMesh, TextAnchor) and Resources.Load giving blank named placeholders.
using System;
using StbImageSharp;

namespace UnityEngine {
    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        protected Texture() { }
    }

    public class Texture2D : Texture {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Decodes PNG or JPEG bytes and takes their size; other bytes leave the texture and give false.
        public bool LoadImage(byte[] data, bool markNonReadable = false) {
            // markNonReadable is ignored and no pixels are stored, unlike Unity, which keeps the
            // decoded pixels in the texture.
            if (data == null || data.Length < 4) return false;
            bool png = data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpg = data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!png && !jpg) return false;
            try {
                ImageResult img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = img.Width; height = img.Height;
                return true;
            } catch (Exception) {
                return false;
            }
        }
    }

    public class Sprite : Object {
        protected Sprite() { }
    }

    public class Material : Object {
        public Material() { }
        public Material(Material source) { mainTexture = source.mainTexture; }
        public Texture mainTexture { get; set; }
    }

    public class Font : Object {
        public Material material { get; set; } = new Material();
    }

    public class Mesh : Object {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
    }

    public class MeshFilter : Component {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component {
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Reading material returns the shared material itself here, whereas Unity hands this
        /// renderer its own copy.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
    }

    public static class Resources {
        /// <summary>
        /// An untyped load makes a Texture2D here, while Unity's untyped Load returns the asset at
        /// the path whatever its type.
        /// </summary>
        public static Object Load(string path) => Load(path, typeof(Texture2D));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance) {
            Object o = systemTypeInstance.IsAssignableFrom(typeof(Texture2D)) ? new Texture2D(2, 2) : (Object)Activator.CreateInstance(systemTypeInstance, true);
            o.name = path.Substring(path.LastIndexOf('/') + 1);
            return o;
        }
    }
}
