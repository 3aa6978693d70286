/*
 * Point-of-interest record; its static all and loadedTypes are shared by every instance and not
 * serialized, while label and marker hold runtime objects.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class POIRo
{
    public static POIRo[] all;
    public static HashSet<string> loadedTypes = new HashSet<string>();

    public string id;
    public string name;
    public string type;
    public float lat;
    public float lon;

    public long createdTime;
    public long updatedTime;

    public string createdBy;
    public string updatedBy;

    public Label label;
    public VisibilityChecker marker;
}
