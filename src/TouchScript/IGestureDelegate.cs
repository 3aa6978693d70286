using TouchScript.Gestures;
using TouchScript.Utils;

namespace TouchScript
{
    /// <summary>
    /// Represents an entity which can be attached to <see cref="Gesture"/> and can control whether it receives touches or should recognize simultaneously with another gesture.
    /// </summary>
    public interface IGestureDelegate
    {
        /// <summary>
        /// Asks the delegate if the gesture should receive a touch point.
        /// </summary>
        /// <param name="gesture">The gesture.</param>
        /// <param name="touch">The touch point.</param>
        /// <returns>Whether the gesture should receive the touch point.</returns>
        bool ShouldReceiveTouch(Gesture gesture, TouchPoint touch);

        /// <summary>
        /// Asks the delegate whether the gesture should start (enter Possible state) or should remain Idle.
        /// </summary>
        /// <param name="gesture">The gesture.</param>
        /// <returns>`true` if the gesture should enter Possible state; `false` if it should remain Idle.</returns>
        bool ShouldBegin(Gesture gesture);

        /// <summary>
        /// Asks the delegate whether two gestures are allowed to recognize simultaneously.
        /// </summary>
        /// <param name="first">First gesture.</param>
        /// <param name="second">Second gesture.</param>
        /// <returns>Whether the two gestures can recognize simultaneously.</returns>
        /// <remarks>
        /// Though if <see cref="ShouldReceiveTouch"/> or <see cref="ShouldBegin"/> decide the gestures won't be able to recognize simultaneously there's no need to request it here.
        /// </remarks>
        bool ShouldRecognizeSimultaneously(Gesture first, Gesture second);
    }
}
