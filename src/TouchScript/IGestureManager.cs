namespace TouchScript
{
    /// <summary>
    /// Public interface for the gesture manager.
    /// </summary>
    public interface IGestureManager
    {
        /// <summary>
        /// Gets or sets default gesture delegate. It will be assigned to newly created gestures and all gestures created in editor prior to execution.
        /// </summary>
        /// <value> The global delegate. </value>
        IGestureDelegate GlobalGestureDelegate { get; set; }
    }
}
