// Stand-in for TouchScript (touch gestures): the gestures the camera listens to. The touch device's
// stand-in reports a recognised gesture through each gesture's one Report method, which sets the
// values and raises the event, as a live (enabled, active) gesture would.
using System;
using UnityEngine;

namespace TouchScript.Gestures {
    public class Gesture : MonoBehaviour {
        protected bool Live => enabled && gameObject.activeInHierarchy;
    }

    public class ScreenTransformGesture : Gesture {
        public Vector2 ScreenPosition { get; private set; }
        public Vector2 PreviousScreenPosition { get; private set; }
        public Vector3 DeltaPosition { get; private set; }
        public float DeltaRotation { get; private set; }
        public float DeltaScale { get; private set; } = 1;
        public event EventHandler<EventArgs> Transformed;

        public void ReportTransform(Vector2 screenPosition, Vector2 previousScreenPosition, Vector3 deltaPosition, float deltaRotation, float deltaScale) {
            if (!Live) return;
            ScreenPosition = screenPosition; PreviousScreenPosition = previousScreenPosition;
            DeltaPosition = deltaPosition; DeltaRotation = deltaRotation; DeltaScale = deltaScale;
            Transformed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class PressGesture : Gesture {
        public Vector2 ScreenPosition { get; private set; }
        public event EventHandler<EventArgs> Pressed;

        public void ReportPress(Vector2 screenPosition) {
            if (!Live) return;
            ScreenPosition = screenPosition;
            Pressed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ReleaseGesture : Gesture {
        public event EventHandler<EventArgs> Released;

        public void ReportRelease() { if (Live) Released?.Invoke(this, EventArgs.Empty); }
    }
}
