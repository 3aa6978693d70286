/*
 * Polygon given as one outer ring string and any number of inner ring strings.
 */
using System;

[Serializable]
public class PolygonRo
{
    public string outer;
    public string[] inners;
}
