/*
 * Serializable data for one piece of a slope: an id, its polyline points, and three stored points
 * near its middle, which the zoom and label-deciding code read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

[Serializable]
public class Segment {
    public string id;
    public List<Vector3> points;
    public Vector3 middle;
    public Vector3 middleStart;
    public Vector3 middleEnd;
    public Segment(string id, List<Vector3> points, Vector3 middle, Vector3 middleStart, Vector3 middleEnd) {
        this.id = id;
        this.points = points;
        this.middle = middle;
        this.middleStart = middleStart;
        this.middleEnd = middleEnd;
    }

}
