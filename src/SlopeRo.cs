/*
 * Slope record tied to its area by areaId, with an integer rating, segment strings, polygon
 * outlines, an isConnector flag and audit fields.
 */
using System;

[Serializable]
public class SlopeRo
{
    public string id;
    public string areaId;
    public string name;
    public string shortName;
    public int rating;

    public string[] segments;
    public PolygonRo[] polygons;

    public bool isConnector;

    public long createdTime;
    public long updatedTime;

    public string createdBy;
    public string updatedBy;
}
