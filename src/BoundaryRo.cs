/*
 * Lat/lon bounding box of an area, as four double-precision edges.
 */
using System;

[Serializable]
public class BoundaryRo
{
    public double topLat;
    public double bottomLat;
    public double leftLon;
    public double rightLon;
}
