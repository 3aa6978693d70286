// Stand-in for Unity's engine (UnityEngine): Camera with a perspective projection (screen z = depth along the camera's forward).
namespace UnityEngine {
    public class Camera : Behaviour {
        static Camera s_Main;

        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public float aspect => (float)Screen.width / Screen.height;
        /// <summary>
        /// Pixel size is always the whole screen here, whereas Unity's follows the camera's
        /// viewport rect.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // The first enabled camera tagged MainCamera on an active object.
        public static Camera main {
            get {
                if (IsMain(s_Main)) return s_Main;
                s_Main = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (IsMain(c)) return s_Main = c;
                return null;
            }
        }
        static bool IsMain(Camera c) => c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera";

        float TanY => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position) {
            Transform t = transform;
            Vector3 l = Quaternion.Inverse(t.rotation) * (position - t.position);
            float ty = TanY, tx = ty * aspect;
            return new Vector3(0.5f + 0.5f * l.x / (l.z * tx), 0.5f + 0.5f * l.y / (l.z * ty), l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        Vector3 ScreenToCameraDirection(Vector3 p) {
            float ty = TanY;
            return new Vector3((p.x / pixelWidth * 2 - 1) * ty * aspect, (p.y / pixelHeight * 2 - 1) * ty, 1);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) {
            Transform t = transform;
            return t.position + t.rotation * (ScreenToCameraDirection(position) * position.z);
        }

        public Ray ScreenPointToRay(Vector3 position) {
            Transform t = transform;
            return new Ray(t.position, t.rotation * ScreenToCameraDirection(position));
        }
    }
}
