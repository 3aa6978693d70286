/*
 * The slopes and lifts of one area, grouped under its areaId.
 */
using System;

[Serializable]
public class SlopesAndLiftsRo
{
    public string areaId;

    public SlopeRo[] slopes;
    public LiftRo[] lifts;
}
