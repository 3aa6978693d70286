/*
 * Groups several map POIs into one clustered marker that shows up to three type icons, with the
 * third turned into a "more" icon when there are more types. SetPOIs builds the icons from the
 * POIs' types and links each POI's label back to this cluster, and SetLocation stores the map
 * position and a unit-sized bounds. Highlight and ShowHighlightImageForType send a type to the
 * matching icon, or to the last icon when none matches; POILabel calls the latter while it
 * flashes. FlyTo moves the camera to the cluster at a distance chosen from the POI spread and the
 * current camera distance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class POICluster : VisibilityChecker {
    public Transform parentPOIs;
    public RectTransform background;
    public RectTransform border;
    public RectTransform button;

    public Vector3 mapPosition;
    /// <summary>
    /// Icons built by SetPOIs and only set there, so Highlight and ShowHighlightImageForType must
    /// come after it.
    /// </summary>
    private POILabel[] pois;
    public float distanceBetweenPOIs;
    // Awake is called when the script instance is being loaded.
    void Awake() {

    }

    public void SetLocation(Vector3 location) {
        myBounds = new Bounds(location, new Vector3(1, 1, 1));
        mapPosition = location;
    }

    public void Highlight(string type) {
        //types should include generics and unique entries
        for (int i = 0; i < pois.Length; i++) {
            if (pois[i].type == type) {
                pois[i].Highlight();
                break;
            } else if (i == pois.Length - 1) {
                pois[i].Highlight();
            }
        }

    }

    public void ShowHighlightImageForType(string type, bool show = true) {
        for (int i = 0; i < pois.Length; i++) {
            if (pois[i].type == type) {
                pois[i].imgFlashOverlay.gameObject.SetActive(show);
                break;
            } else if (i == pois.Length - 1) {
                pois[i].imgFlashOverlay.gameObject.SetActive(show);
            }
        }
    }

    //for best usage, pois should be sorted by proper z index
    public void SetPOIs(List<POIRo> pois) {
        Dictionary<string, int> typesToAmountOfPOIs = new Dictionary<string, int>();
        foreach (POIRo poi in pois) {
            POILabel poiLabel = (POILabel)poi.marker;
            poiLabel.inCluster = this;
            if (typesToAmountOfPOIs.ContainsKey(poi.type)) {
                typesToAmountOfPOIs[poi.type] = typesToAmountOfPOIs[poi.type] + 1;
            } else {
                typesToAmountOfPOIs[poi.type] = 1;             
            }


        }
        List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>(typesToAmountOfPOIs);

        // Then we sort the list by descending value
        list.Sort(delegate (KeyValuePair<string, int> firstPair,
            KeyValuePair<string, int> nextPair) {
                return nextPair.Value.CompareTo(firstPair.Value);
            }
        );

        int widthForEach = 12; //2side paddding, sprite, padding
        int count = Mathf.Min(3, list.Count);
        int originalCount = count;
        // With more than three types, the last of the three slots becomes "more": counts A 5, B 3,
        // C 2, D 1 give A, B, more.
        if (list.Count > count) {
            count--;
        }
        this.pois = new POILabel[originalCount];


        // Centres the row on zero, so three icons start at -12 and sit at -12, 0 and 12.
        float startX = -(originalCount - 1) * 0.5f * widthForEach;
        for (int i = 0; i < originalCount; i++) {
            GameObject markerObject = Instantiate(CreateTerrain.Instance.markerManager.POIPrefab,
            new Vector3(i *13, -12 + 6, 0),
            Quaternion.identity, parentPOIs);
            POILabel marker = markerObject.GetComponent<POILabel>();
            if(i < count) {
                marker.SetType(list[i].Key);
            } else {
                marker.SetType("more");
            }
           
            marker.GetComponent<RectTransform>().anchoredPosition = new Vector2(startX + i * widthForEach, 0);
            this.pois[i] = marker;
        }
        // With three icons the background is 24 wide, the button 36 and the border 44.
        background.sizeDelta = new Vector2(widthForEach*(originalCount - 1), background.sizeDelta.y);
        button.sizeDelta = new Vector2(widthForEach * originalCount, background.sizeDelta.y);
        border.sizeDelta = new Vector2(widthForEach * originalCount + 8, border.sizeDelta.y);
    }

    protected override void SetVisible(bool shouldShow, bool alreadyOffScreen) {
    }

    public void FlyTo() {
        CalculateDistanceToCamera();
        float distance = 16;
        if(distanceBetweenPOIs > 20) {
            distance = 30;
        } else if(distanceBetweenPOIs > 15) {
            distance = 16;
        }
        // A close camera overrides the spread rule: a spread of 25 gives 30, but 12 if the camera
        // is within 35.
        if (distanceToCamera < 35) {
            distance = 12;
        }
        MyCameraController.FlyToPoint(location, distance);
    }
}
