/*
 * A single POI icon on the map whose sprite and flash-overlay sprite follow its type, and which
 * can flash to draw attention. When the label belongs to a POICluster, flashing lights the
 * cluster's matching icon instead of its own overlay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class POILabel : VisibilityChecker {
    public Image imgPOI;
    public Image imgFlashOverlay;
    public POICluster inCluster;
    public string type;
    // Awake is called when the script instance is being loaded.
    void Awake() {
        Setup(false);
    }


    public void SetType(string type) {
        this.type = type;
        imgFlashOverlay.sprite = CreateTerrain.Instance.markerManager.GetHighlightedSpriteForPOIType(type);
        imgPOI.sprite = CreateTerrain.Instance.markerManager.GetSpriteForPOIType(type);
    }

    public void SetLocation(Vector3 location) {
        myBounds = new Bounds(location, new Vector3(1, 1, 1));
    }

    public void Highlight() {
        SetVisible(true, true);
        StartCoroutine(HighlightCoroutine());
    }

    private IEnumerator HighlightCoroutine() {
        float highlightDuration = CreateTerrain.Instance.slopeAndLiftManager.highlightDuration;
        // Halved because each loop has one on phase and one off phase; 18 flashes at 0.5 s give 9
        // cycles of 0.25 s on and 0.25 s off, in unscaled time.
        float highlightFlashCount = CreateTerrain.Instance.slopeAndLiftManager.highlightFlashCount/2;
        yield return null;
        int flashes = 0;

        while (flashes < highlightFlashCount) {
            if (inCluster == null) {
                imgFlashOverlay.gameObject.SetActive(true);
            } else {
                inCluster.ShowHighlightImageForType(type);
            }
                

            yield return new WaitForSecondsRealtime(highlightDuration/2);

            // Turned off even inside a cluster, so the label's own overlay ends hidden either way.
            imgFlashOverlay.gameObject.SetActive(false);
            if(inCluster != null) {
                inCluster.ShowHighlightImageForType(type, false);
            }
                        

            yield return new WaitForSecondsRealtime(highlightDuration / 2);

            flashes++;
        }
        imgFlashOverlay.gameObject.SetActive(false);
    }
}
