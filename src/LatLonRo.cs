/*
 * Latitude/longitude pair as floats; ToVector2 puts lat in x and lon in y.
 */
using System;
using UnityEngine;

[Serializable]
public class LatLonRo
{
    public float lat;
    public float lon;

    public LatLonRo(float lat, float lon)
    {
        this.lat = lat;
        this.lon = lon;
    }

    public Vector2 ToVector2()
    {
        return new Vector2(lat, lon);
    }
}
