/*
 * Serializable snapshot of one area: identity, region and rating type, camera start point and
 * bearing, boundary, timestamps, and arrays of settlements, peaks, points of interest, lifts,
 * slopes and streets.
 */
using System;

[Serializable]
public class AreaRo
{
    public string id;
    public string countryId;
    public string region;
    public string name;

    public string ratingType;

    public LatLonRo cameraStartPosition;
    public float cameraBearing;

    public SettlementAreaRo[] settlementAreas;
    public MountainPeakRo[] mountainPeaks;
    public POIRo[] pois;

    public long createdTime;
    public long updatedTime;

    public string extras;
    public BoundaryRo boundary;

    public string elevation;

    public LiftRo[] lifts;
    public SlopeRo[] slopes;
    public StreetRo[] streets;
}
