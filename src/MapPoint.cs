/*
 * Mutable pair of float x and z coordinates, with no y.
 */
using UnityEngine;

public class MapPoint
{
    public float x;
    public float z;

    public MapPoint(float x, float z)
    {
        this.x = x;
        this.z = z;
    }
}
