namespace TouchScript
{
    /// <summary>
    /// Interface for entities which are capable of on-screen debug information.
    /// </summary>
    public interface IDebuggable
    {
        /// <summary>
        /// Determines whether debug mode is enabled for this object.
        /// </summary>
        bool DebugMode { get; set; }
    }
}
