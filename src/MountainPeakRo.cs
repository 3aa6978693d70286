/*
 * Named peak with an integer altitude, a lat/lon position, audit fields and the Label objects
 * attached to it.
 */
using System;

[Serializable]
public class MountainPeakRo
{
    public string id;
    public string name;
    public int altitude;
    public float lat;
    public float lon;

    public long createdTime;
    public long updatedTime;

    public string createdBy;
    public string updatedBy;

    public Label[] labels;
}
