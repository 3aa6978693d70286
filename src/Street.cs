/*
 * Serializable record of one street: its id, polyline points, names, type and category, plus
 * middle points and a Vectrosity line that the constructor leaves at their defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

[Serializable]
public class Street {
    public string id;
    public List<Vector3> points;
    public Vector3 middle;
    public Vector3 middleStart;
    public Vector3 middleEnd;
    public string name;
    public string shortName;
    public string type;
    public string category;

    public VectorLine line;

    public Street(string id, List<Vector3> points, string name, string shortName, string category, string type) {
        this.id = id;
        this.points = points;
        this.name = name;
        this.shortName = shortName;
        this.category = category;
        this.type = type;
    }

}
