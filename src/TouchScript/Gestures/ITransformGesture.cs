using System;
using TouchScript.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace TouchScript.Gestures
{
    /// <summary>
    /// Interface for a transform gesture user to intercept and control the transformations happening during a gesture.
    /// </summary>
    public interface ITransformGesture
    {
        /// <summary>
        /// Occurs when the gesture successfully recognizes.
        /// </summary>
        event EventHandler<EventArgs> TransformStarted;

        /// <summary>
        /// Occurs when the gesture state changes.
        /// </summary>
        event EventHandler<EventArgs> Transformed;

        /// <summary>
        /// Occurs when a recognized gesture ends.
        /// </summary>
        event EventHandler<EventArgs> TransformCompleted;

        /// <summary>
        /// Apply the transform without waiting for the gesture to finish.
        /// </summary>
        void ApplyTransform(Transform target);
    }
}
