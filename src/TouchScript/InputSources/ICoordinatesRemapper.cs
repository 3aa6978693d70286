using UnityEngine;

namespace TouchScript.InputSources
{
    /// <summary>
    /// An interface for a correction class to use when the screen is moved, rotated, resized or otherwise subject to unusual pre-processing to screen space.
    /// Any class implementing this interface can be supplied to input source to remap the coordinates' space to internal space.
    /// </summary>
    public interface ICoordinatesRemapper
    {
        /// <summary>
        /// Called internally to remaps the pixel coordinates. Should not be manually called.
        /// </summary>
        /// <param name="input">Original coordinates in pixel space.</param>
        /// <returns>Coordinates in application's domain space.</returns>
        Vector2 Remap(Vector2 input);
    }
}
