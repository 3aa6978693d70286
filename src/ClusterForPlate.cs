/*
 * Holds a cluster's latitude, longitude, position, member count and names. The constructor sets
 * them all and stores the given list itself rather than a copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClusterForPlate
{
    public float lat, lon;
    public int position;
    public int memberCount;
    public List<string> names;

    public ClusterForPlate(float lat, float lon, int position, int memberCount, List<string> names)
    {
        this.lat = lat;
        this.lon = lon;
        this.position = position;
        this.memberCount = memberCount;
        this.names = names;
    }
}
