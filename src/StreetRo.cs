/*
 * Street record with type and category strings, a route held as a points string, and creation and
 * update audit fields.
 */
using System;

[Serializable]
public class StreetRo
{
    public string id;
    public string name;
    public string shortName;
    public string type;
    public string category;
    public string points;

    public long createdTime;
    public long updatedTime;

    public string createdBy;
    public string updatedBy;
}
