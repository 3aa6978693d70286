// Stand-in for TouchScript (touch gestures): types the library's interfaces in src/TouchScript name.
namespace TouchScript {
    public class TouchPoint { }
}

namespace TouchScript.Layers {
    public class TouchLayer : UnityEngine.MonoBehaviour { }
}

namespace TouchScript.Utils {
    static class TouchUtils { }
}
