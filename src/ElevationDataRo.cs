/*
 * Elevation grid given as a width, a height and one flat int array.
 */
using System;

[Serializable]
public class ElevationDataRo
{
    public int width;
    public int height;

    public int[] metres;
}
