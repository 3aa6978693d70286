/*
 * Serializable record of a named settlement area with its outline as LatLonRo points, a render
 * strategy, creation and update metadata, and placed labels.
 */
using System;
using UnityEngine;
using Vectrosity;

[Serializable]
public class SettlementArea {
    public string id;
    public string name;
    public string subName;
    public RenderStrategy renderStrategy;
    public long createdTime;
    public long updatedTime;
    public string createdBy;
    public string updatedBy;
    public LatLonRo[] shape;
    public Label[] labels;
}
public class Label {
    public String name;
    public Vector3 position;
    public GameObject gameObject;
    public override string ToString() {
        // Gives the name, a colon and the position's vector text.
        return name + ": " + position.ToString();
    }
}
