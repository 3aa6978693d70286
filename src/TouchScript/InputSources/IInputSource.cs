using TouchScript.Layers;

namespace TouchScript.InputSources
{
    /// <summary>
    /// A point of origin for touch input in TouchScript.
    /// Any class implementing this interface can be plugged in and used as a valid input source adapter for gestures processing.
    /// </summary>
    public interface IInputSource
    {
        /// <summary>
        /// Gets or sets an <see cref="ICoordinatesRemapper"/> to use by touch point position.
        /// </summary>
        /// <value> The coordinates remapper. </value>
        ICoordinatesRemapper CoordinatesRemapper { get; set; }

        /// <summary>
        /// Called internally every frame to update touch data.
        /// </summary>
        void UpdateInput();

        /// <summary>
        /// Cancels a touch point.
        /// </summary>
        /// <param name="touch">The touch point.</param>
        /// <param name="return">If set to <c>true</c> the cancelled touch point should return into the pool.</param>
		void CancelTouch(TouchPoint touch, bool @return);
    }
}
