// Stand-in for Unity's engine (UnityEngine): LayerMask over the built-in layers and those the host
// declares with Engine.DeclareLayers.
namespace UnityEngine {
    public struct LayerMask {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int mask) => new LayerMask { value = mask };

        public static int NameToLayer(string layerName) => System.Array.IndexOf(Engine.layers, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Engine.layers[layer] ?? "" : "";
        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (var n in layerNames) {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
