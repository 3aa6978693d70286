/*
 * Lift record whose route is held as a single points string, with audit fields.
 */
using System;

[Serializable]
public class LiftRo
{
    public string id;
    public string name;
    public string shortName;
    public string liftType;
    
    public string points;

    public long createdTime;
    public long updatedTime;

    public string createdBy;
    public string updatedBy;
}
