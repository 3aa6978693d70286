namespace TouchScript.Layers
{
    /// <summary>
    /// Interface for <see cref="TouchLayer"/> delegate.
    /// </summary>
    public interface ILayerDelegate
    {
        /// <summary>
        /// Asks the delegate if the layer should receive a touch point.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="touch">The touch point.</param>
        /// <returns>Whether the gesture should receive the touch point.</returns>
        bool ShouldReceiveTouch(TouchLayer layer, TouchPoint touch);
    }
}
