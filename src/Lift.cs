/*
 * Serializable record of one lift: its path points, three reference positions, names and type
 * code, plus the line and marker objects drawn for it. Static members hold state shared by every
 * lift: the full array, the shared start and end lines, and a set of loaded type codes.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

[System.Serializable]
public class Lift
{
    public string id;
    public List<Vector3> points;
    public Vector3 middle;
    public Vector3 middleStart;
    public Vector3 middleEnd;
    public string name;
    public string shortName;
    public string liftType;

    public VectorLine line;
    public VisibilityChecker marker;

    public static HashSet<string> loadedTypes = new HashSet<string>();

    public static Lift[] all;
    public static VectorLine starts;
    public static VectorLine ends;

    public Lift(string id, List<Vector3> points, string name, string shortName, string liftType, Vector3 middle, Vector3 middleStart, Vector3 middleEnd)
    {
        this.id = id;
        this.points = points;
        this.name = name;
        this.shortName = shortName;
        this.liftType = liftType;
        this.middle = middle;
        this.middleStart = middleStart;
        this.middleEnd = middleEnd;
    }

    /// <summary>
    /// Maps CHAIR, DRAG and GONDOLA to fixed labels, and any other code, null included, returns
    /// "Lift".
    /// </summary>
    public static string GetNameForType(string type)
    {
        switch (type)
        {
            case "CHAIR":
                {
                    return "Sessel";
                }
            case "DRAG":
                {
                    return "Schlepp";
                }
            case "GONDOLA":
                {
                    return "Gondel";
                }
            default:
                return "Lift";
        }
    }
}
