/*
 * Holds one ski slope: its id, names, difficulty rating, connector flag and segments, plus lines
 * and markers that the constructor leaves unset. Static members keep the full slope list and the
 * set of loaded ratings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

[Serializable]
public class Slope
{
    public static Slope[] all;
    public string id;
    public Segment[] segments;

    //info
    public string shortName;
    public string name;
    public int rating;
    public bool isConnector;

    //delivered material
    public VectorLine[] lines;
    public VisibilityChecker[] markers;

    public static HashSet<int> loadedRatings = new HashSet<int>();

    public Slope(string id, string shortName, string name, int rating, bool isConnector, Segment[] segments) {
        this.id = id;
        this.shortName = shortName;
        this.name = name;
        this.rating = rating;
        this.isConnector = isConnector;
        this.segments = segments;
    }


    /// <summary>
    /// Maps ratings 0 to 3 to the German colour names for green, blue, red and black; any other
    /// value, such as 4 or -1, gives "Sonstige".
    /// </summary>
    public static string GetNameForRating(int rating) {
        if (rating == 0) {
            return "Grün";
        } else if (rating == 1) {
            return "Blau";
        } else if (rating == 2) {
            return "Rot";
        } else if (rating == 3) {
            return "Schwarz";
        } else {
            return "Sonstige";
        }
    }
}
