/*
 * A position fix with accuracy and a timestamp in milliseconds held as a long.
 */
using System;

[Serializable]
public class LocationRo
{
    public float lat;
    public float lon;
    public float accuracy;
    public long timeMillis;
}
