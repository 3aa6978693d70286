/*
 * Polyline as an array of latitude/longitude points.
 */
using System;

[Serializable]
public class LineRo
{
    public LatLonRo[] points;
}
