/*
 * Anything that exposes a Rect for its label on a canvas.
 */
using UnityEngine;

public interface ILabelOnCanvas
{
    Rect bounds { get; }
}
