namespace TouchScript.Devices.Display
{
    /// <summary>
    /// Container for hardware device information.
    /// </summary>
    public interface IDisplayDevice
    {
        /// <summary>
        /// Gets a human-readable name describing the device.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets display DPI.
        /// </summary>
        float DPI { get; set; }
    }
}
