// Stand-in for Unity's engine (UnityEngine.SceneManagement): loading a scene rebuilds it from the
// builder the host registered with Engine.RegisterScene.
namespace UnityEngine.SceneManagement {
    public struct Scene {
        public int buildIndex { get; internal set; }
    }

    public class SceneManager {
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };
    }
}
