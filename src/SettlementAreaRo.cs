/*
 * Settlement with name, subName and a polygon; renderStrategy is kept as a string, not the
 * RenderStrategy enum.
 */
using System;

[Serializable]
public class SettlementAreaRo
{
    public string id;
    public string name;
    public string subName;

    public string renderStrategy;
    public PolygonRo polygon;

    public long createdTime;
    public long updatedTime;

    public string createdBy;
    public string updatedBy;
}
