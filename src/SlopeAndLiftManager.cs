/*
 * Holds the downloaded lifts and slopes, moves the camera to one of them by id, and flashes its
 * lines between their own colour and width and a highlight colour and width. POILabel also reads
 * the flash timing fields here. Two ShouldShowDecider classes judge a segment by how long it looks
 * on screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class SlopeAndLiftManager : MonoBehaviour {
    public CreateTerrain terrain;

    public Color highlightColor = new Color32(255, 245, 0, 255);
    public float highlightDuration = 0.5f;
    public float highlightFlashCount = 18;
    public float highlightWidth;

    public Lift[] lifts;
    public Slope[] slopes;

    // The colour and width each line had before its first flash, so a flash started during another
    // restores them too.
    private Dictionary<VectorLine, Color> originalColors = new Dictionary<VectorLine, Color>();
    private Dictionary<VectorLine, float> originalWidths = new Dictionary<VectorLine, float>();

    // Use this for initialization
    public void Start() {
        // Scales the highlight width with screen density, so 460 dpi gives 20.
        this.highlightWidth = (Screen.dpi / 23);
    }

    //call after initial data is downloaded
    public void setLiftsAndSlopes(Lift[] newLifts, Slope[] newSlopes) {
        // Must run before zoomToSlope or zoomToLift, which loop over these arrays.
        lifts = newLifts;
        slopes = newSlopes;
    }

    public void zoomToSlope(string slopeId) {
        Slope slopeToZoomTo = null;
        foreach (Slope slope in slopes) {
            if (slope.id.Equals(slopeId)) {
                slopeToZoomTo = slope;
                break;
            }
        }
        if (slopeToZoomTo != null) {
            if (slopeToZoomTo.segments.Length > 0) {
                // Picks the middle segment by index: 5 segments give index 2, and 4 segments also
                // give 2.
                int index = slopeToZoomTo.segments.Length / 2;
                MyCameraController.FlyToPoint(slopeToZoomTo.segments[index].middle, 100);
            }
            // Every line of the slope flashes at once, each in its own coroutine.
            for (int i = 0; i < slopeToZoomTo.lines.Length; i++) {
                StartCoroutine(HighlightLine(slopeToZoomTo.lines[i]));
            }
        }
    }


    public void zoomToLift(string liftId) {
        Lift liftToZoomTo = null;
        foreach (Lift lift in lifts) {
            if (lift.id.Equals(liftId)) {
                liftToZoomTo = lift;
                break;
            }
        }
        if (liftToZoomTo != null) {
            MyCameraController.FlyToPoint(liftToZoomTo.middle, 100);
            StartCoroutine(HighlightLine(liftToZoomTo.line));
        }
    }


    private IEnumerator HighlightLine(VectorLine line) {
        if (!originalColors.ContainsKey(line)) {
            // Reads the colour and width of the line's first element, with alpha forced to 255.
            originalColors[line] = new Color32(line.GetColor(0).r, line.GetColor(0).g, line.GetColor(0).b, 255);
            originalWidths[line] = line.GetWidth(0);
        }
        Color original = originalColors[line];
        float originalWidth = originalWidths[line];
        Color from = original;
        Color to = highlightColor;
        float fromWidth = originalWidth;
        float toWidth = highlightWidth;
        int flashes = 0;

        // Each pass fades one way over highlightDuration in scaled time and then swaps the ends,
        // so one flash here is half a cycle: 18 passes at 0.5 s make nine round trips in about 9
        // s.
        while (flashes < highlightFlashCount) {
            float elapsedTime = 0;
            while (elapsedTime < highlightDuration) {
                float t = elapsedTime / highlightDuration;
                line.SetColor(Color.Lerp(from, to, t));
                line.SetWidth(Mathf.Lerp(fromWidth, toWidth, t));
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            Color holder = from;
            from = to;
            to = holder;

            float holderWidth = fromWidth;
            fromWidth = toWidth;
            toWidth = holderWidth;
            flashes++;
        }
        // Sets the exact originals, because the fade stops just short of t = 1.
        line.SetWidth(originalWidth);
        line.SetColor(original);
    }
}

public class SlopeNameShouldShowDecider : ShouldShowDecider {
    private Segment segment;
    private float labelWidth;
    public SlopeNameShouldShowDecider(Segment segment, float labelWidth) {
        this.segment = segment;
        this.labelWidth = labelWidth;
    }

    public bool ShouldShow() {
        // Segments more than 800 units from the camera never show their name.
        if (Vector3.Distance(Camera.main.transform.position, segment.middle) > 800) {
            return false;
        }
        float distanceScreenSpace = Vector2.Distance(Camera.main.WorldToScreenPoint(segment.points[0]), Camera.main.WorldToScreenPoint(segment.points[segment.points.Count - 1]));
        // Shows only when 70% of the end-to-end screen distance exceeds the label width: ends 200
        // px apart give 140, which is enough for a 120 px label.
        return distanceScreenSpace * 0.7f > labelWidth;
    }

}

public class SlopeShouldShowDecider : ShouldShowDecider {
    private Segment segment;
    private float showThreshold;
    public SlopeShouldShowDecider(Segment segment, float showThreshold) {
        this.segment = segment;
        this.showThreshold = showThreshold;
    }

    public bool ShouldShow() {
        // Compares the straight screen distance between the first and last point and ignores the
        // path between them.
        float distanceScreenSpace = Vector2.Distance(Camera.main.WorldToScreenPoint(segment.points[0]), Camera.main.WorldToScreenPoint(segment.points[segment.points.Count - 1]));
        return distanceScreenSpace > showThreshold;
    }
}
