// Stand-in for TextMesh Pro (TMPro): the 3D text component and the alignment value Benchmark03 uses.
using UnityEngine;

namespace TMPro {
    public enum TextAlignmentOptions { Center }

    public class TextMeshPro : MonoBehaviour {
        public string text { get; set; }
        public float fontSize { get; set; }
        public Color color { get; set; } = Color.white;
        public TextAlignmentOptions alignment { get; set; }
    }
}
