/*
 * Mutable pair of integer x and z coordinates, with no y.
 */
using UnityEngine;

public class MapPointInt
{
    public int x;
    public int z;

    public MapPointInt(int x, int z)
    {
        this.x = x;
        this.z = z;
    }
}
