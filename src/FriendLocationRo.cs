/*
 * One friend's last known position, with name, accuracy and a lastSeen string, plus a wrapper that
 * holds an array of them.
 */
using System;

[Serializable]
public class FriendLocationRo
{
    public string name;
    public float lat;
    public float lon;
    public string lastSeen;
    public float accuracy;
}

[Serializable]
public class FriendLocationsRo
{
    public FriendLocationRo[] locations;

    public FriendLocationsRo(FriendLocationRo[] locations)
    {
        this.locations = locations;
    }
}
