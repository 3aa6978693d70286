/*
 * Builds screen-space UI markers for a terrain map and keeps them pinned to their world positions:
 * plates for piste segments, lift markers, settlement and peak labels, POI icons, and POI
 * clusters. Each create method destroys the previous set, instantiates prefabs under the canvas,
 * and registers their VisibilityCheckers in shared lists. LateUpdate then projects every stored
 * world position through Camera.main whenever the camera moved or the settleCam countdown is
 * running, and deactivates any marker whose projection equals Vector3.zero. A mouse press hides
 * the settlement, peak and POI labels and all clusters. A release, or the countdown reaching 1,
 * regroups visible POIs into clusters and redraws the other labels nearest-first, hiding any label
 * covered by a closer one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MarkerManager : MonoBehaviour, MapListener {

    /// <summary>
    /// Prefab for segments of slopes that have a short name; used by addShortNamePlate.
    /// </summary>
    public GameObject pisteMarkerPrefab;
    /// <summary>
    /// Prefab for segments of slopes whose short name is empty; it shows the full name rotated
    /// along the segment.
    /// </summary>
    public GameObject slopeNamePrefab;

    public GameObject liftMarkerPrefab;

    public GameObject cityNamePrefab;
    public GameObject mountainNamePrefab;

    public GameObject POIPrefab;
    public GameObject POIClusterPrefab;

    public Transform canvas;
    /// <summary>
    /// Every checker created here, including lift and piste plates, so that
    /// UpdateAllVisibilityCheckers can reach them all.
    /// </summary>
    Transform exclusiveLabels;

    public CreateTerrain terrain;

    private Slope[] slopes;
    private Lift[] lifts;

    private List<GameObject> allPistePlates = new List<GameObject>();
    private List<GameObject> allLiftMarkers = new List<GameObject>();

    private List<VisibilityChecker> visibilityCheckers = new List<VisibilityChecker>();
    /// <summary>
    /// Settlement and peak labels only: hidden on mouse down, and depth-sorted and overlap-tested
    /// in SortAndCheckLabels.
    /// </summary>
    private List<VisibilityChecker> visibilityCheckersDisableOnMouseDown = new List<VisibilityChecker>();
    /// <summary>
    /// Clusters from the last CheckAndClusterPOIs run; all are destroyed and rebuilt on each run.
    /// </summary>
    private List<POICluster> poiClusters = new List<POICluster>();
    /// <summary>
    /// POI labels are hidden on mouse down but are kept out of the sort and overlap pass, which
    /// clusters replace for them.
    /// </summary>
    private List<POILabel> visibilityCheckersPOIs = new List<POILabel>();

    /// <summary>
    /// Labels whose gameObject fields point at the instantiated markers; LateUpdate reads positions
    /// from them, and the next create call destroys their markers.
    /// </summary>
    private Label[] labelsSettlementAreas;
    private Label[] labelsPeaks;
    private Label[] labelsPOIs;

    /// <summary>
    /// Keyed by segment id; Dictionary.Add throws if two segments share an id.
    /// </summary>
    private Dictionary<string, GameObject> pisteEntityMap = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> liftEntityMap = new Dictionary<string, GameObject>();
    /// <summary>
    /// The lift icon Image per lift id, kept so LateUpdate can mirror it without searching the
    /// children each frame.
    /// </summary>
    private Dictionary<string, UnityEngine.UI.Image > liftImageMap = new Dictionary<string, UnityEngine.UI.Image>();

    /// <summary>
    /// Added to a from-to rotation so the plate's long side lies along the segment rather than
    /// across it; the half-turn keeps text from reading upside down.
    /// </summary>
    private Quaternion deg90Rotate = Quaternion.Euler(0, 0, 90);
    private Quaternion deg180Rotate = Quaternion.Euler(0, 0, 180);

    private Vector3 lastCameraPosition = Vector3.zero;
    private Quaternion lastCameraRotation = Quaternion.identity;

    public Sprite dragLiftIcon;
    public Sprite chairLiftIcon;
    public Sprite gondolaIcon;
    public Sprite zipIcon;
    public Sprite trainIcon;

    public Sprite sprPOIHut;
    public Sprite sprPOIHutHighlight;
    public Sprite sprPOIToilet;
    public Sprite sprPOIToiletHighlight;
    public Sprite sprPOIParking;
    public Sprite sprPOIParkingHighlight;
    public Sprite sprPOIOther;
    public Sprite sprPOIOtherHighlight;
    public Sprite sprPOIMore;
    public Sprite sprPOIMoreHighlight;
    public Sprite sprPOIBus;
    public Sprite sprPOIBusHighlight;
    public Sprite sprPOIWebcam;
    public Sprite sprPOIWebcamHighlight;

    private float lastCameraFOV;

    /// <summary>
    /// Frames of forced label work still pending. Values above 1 hide labels, 1 triggers
    /// reclustering and sorting, and each repositioning frame counts it down. It starts at 2 so the
    /// first frames settle the labels without any camera movement.
    /// </summary>
    private int settleCam = 2;

    private Color liftColorNormal = Color.black;
    /// <summary>
    /// Used instead of black for lift names when createLiftMarkers is told the map is North
    /// American.
    /// </summary>
    private Color liftColorNa = new Color(0.6f, 0.054901961153746f, 0.054901961153746f);

    private void Awake()
    {
        // Registers as a MapListener so the terrain can call MapChangedEnabledState.
        terrain.AddMapListener(this);
    }

    private void TestFunction()
    {
    }

    /// <summary>
    /// Slopes are stored because LateUpdate walks them again each frame to find their plates in
    /// pisteEntityMap by segment id.
    /// </summary>
    public void createPistePlates(Slope[] slopes)
    {
        this.slopes = slopes;
        // destroy any that we already had
        foreach (GameObject plate in allPistePlates)
        {
            // The checker is removed before the object is destroyed, so the shared list holds no
            // references to destroyed components.
            visibilityCheckers.Remove(plate.GetComponent<VisibilityChecker>());
            Destroy(plate);
        }
        allPistePlates.Clear();
        pisteEntityMap.Clear();

        // how large should the cursor plates be?
        float showThreshold = (Screen.dpi / 4.7f); // this is a fast and crappy way to scale things inversely to dpi ... acceptable since this will only work on the target platform

        // for each cursor we need to create our inspector plate
        List<VisibilityChecker> sortedCheckers = new List<VisibilityChecker>();

        foreach (Slope slope in slopes)
        {
            // The list is reused across slopes, and ToArray copies it, so each slope receives its
            // own array.
            sortedCheckers.Clear();

            // Connector slopes get no plates and end up with an empty markers array. LateUpdate
            // skips them too, so they never hit a missing map key.
            if (!slope.isConnector) {
                foreach (Segment segment in slope.segments)
                {
                    // create a UI plate
                    if (slope.shortName != string.Empty)
                    {
                        sortedCheckers.Add(addShortNamePlate(slope, segment, showThreshold));
                    }
                    else
                    {
                        sortedCheckers.Add(addLongNamePlate(slope, segment, showThreshold));
                    }
                }
            }

            // The checkers are in segment order, one per segment, so each slope's markers line up
            // with its segments.
            slope.markers = sortedCheckers.ToArray();
        }
    }

    private VisibilityChecker addLongNamePlate(Slope slope, Segment segment, float showThreshold)
    {
        GameObject newObj = Instantiate(slopeNamePrefab);
        allPistePlates.Add(newObj);
        pisteEntityMap.Add(segment.id, newObj);

        // parent it, reset it, and scale it properly
        newObj.transform.SetParent(canvas, false);

        Text text = newObj.GetComponentInChildren<Text>();
        text.color = terrain.GetColourForRating(slope.rating);
        text.text = slope.name;

        RectTransform rt = newObj.GetComponent<RectTransform>();
        // The plate is sized to the text plus padding. For example, a preferred width of 100 gives
        // 10 + 105 = 115 by 20. The same width goes to the decider, which can use it to judge
        // whether the name fits the segment.
        float width = 10 + text.preferredWidth * 1.05f;
        rt.sizeDelta = new Vector2(width, 20);

        VisibilityChecker checker = newObj.GetComponent<VisibilityChecker>();
        checker.SetLocation(segment.middle);
        checker.SetShouldShowDecider(new SlopeNameShouldShowDecider(segment, width));
        visibilityCheckers.Add(checker);

        return checker;
    }

    private VisibilityChecker addShortNamePlate(Slope slope, Segment segment, float showThreshold)
    {
        GameObject newObj = Instantiate(pisteMarkerPrefab);
        allPistePlates.Add(newObj);
        pisteEntityMap.Add(segment.id, newObj);

        // parent it, reset it, and scale it properly
        newObj.transform.SetParent(canvas, false);

        VisibilityChecker checker = newObj.GetComponent<VisibilityChecker>();
        checker.SetLocation(segment.middle);
        // This decider takes the dpi-based threshold instead of a text width, because the plate
        // shows only the short name.
        checker.SetShouldShowDecider(new SlopeShouldShowDecider(segment, showThreshold));
        visibilityCheckers.Add(checker);

        Text text = newObj.GetComponentInChildren<Text>();
        text.text = slope.shortName;
        Image image = newObj.GetComponentInChildren<Image>();
        // The rating colour goes on the plate background here, whereas the long-name plate colours
        // the text.
        image.color = terrain.GetColourForRating(slope.rating);

        return checker;
    }

    public void addCityNamePlate(SettlementArea[] areas, float showThreshold)
    {
        // The old labels are null only before the first call. Each old marker is removed from both
        // lists it was added to before it is destroyed.
        if (labelsSettlementAreas != null) {
            foreach (Label label in labelsSettlementAreas)
            {
                visibilityCheckers.Remove(label.gameObject.GetComponent<VisibilityChecker>());
                visibilityCheckersDisableOnMouseDown.Remove(label.gameObject.GetComponent<VisibilityChecker>());
                Destroy(label.gameObject);
            }
        }

        var allLabels = new List<Label>();

        foreach (SettlementArea area in areas)
        {
            // Areas without labels and labels that are null or unnamed are skipped, so they get no
            // marker and are not kept in labelsSettlementAreas.
            if (area.labels == null)
            {
                continue;
            }
            foreach (Label l in area.labels)
            {
                if (l == null || String.IsNullOrEmpty(l.name))
                {
                    continue;
                }

                allLabels.Add(l);

                GameObject newObj = Instantiate(cityNamePrefab);
                l.gameObject = newObj;
                newObj.transform.SetParent(canvas, false);
                // Moving the label to the start of the canvas children draws it beneath later
                // siblings. SortAndCheckLabels reorders these labels later.
                newObj.transform.SetAsFirstSibling();


                CityLabel checker = newObj.GetComponent<CityLabel>();
                // The area is passed as a whole rather than a single point; the label gets its own
                // position from CityLabel.
                checker.SetArea(area);
                visibilityCheckers.Add(checker);
                visibilityCheckersDisableOnMouseDown.Add(checker);
            }
        }

        labelsSettlementAreas = allLabels.ToArray();
    }

    public void addPeaksNamePlate(MountainPeakRo[] peaks, float showThreshold)
    {
        if (labelsPeaks != null)
        {
            foreach (Label label in labelsPeaks)
            {
                visibilityCheckers.Remove(label.gameObject.GetComponent<VisibilityChecker>());
                visibilityCheckersDisableOnMouseDown.Remove(label.gameObject.GetComponent<VisibilityChecker>());
                Destroy(label.gameObject);
            }
        }

        Debug.Log("MOUNTAINS: " + peaks.Length);

        var allLabels = new List<Label>();

        foreach (MountainPeakRo peak in peaks)
        {
            // Only each peak's first label gets a marker. A peak whose labels array is empty
            // throws here.
            Label l = peak.labels[0];
            if (l == null)
            {
                continue;
            }

            allLabels.Add(l);

            GameObject newObj = Instantiate(mountainNamePrefab);
            l.gameObject = newObj;
            newObj.transform.SetParent(canvas, false);
            newObj.transform.SetAsFirstSibling();

            MountainLabel checker = newObj.GetComponent<MountainLabel>();
            // The altitude is shown as its plain ToString form, with no unit added.
            checker.SetText(peak.name, peak.altitude.ToString());
            checker.SetLocation(l.position);
            visibilityCheckers.Add(checker);
            visibilityCheckersDisableOnMouseDown.Add(checker);
        }

        labelsPeaks = allLabels.ToArray();
    }

    public void addPOIs(POIRo[] pois, float showThreshold)
    {
        if (labelsPOIs != null)
        {
            foreach (Label label in labelsPOIs)
            {
                visibilityCheckers.Remove(label.gameObject.GetComponent<VisibilityChecker>());
                // POI markers were registered in visibilityCheckersPOIs rather than the mouse-down
                // list, so that is the list cleaned here.
                visibilityCheckersPOIs.Remove(label.gameObject.GetComponent<POILabel>());
                Destroy(label.gameObject);
            }
        }

        Debug.Log("POIS: " + pois.Length);

        var allLabels = new List<Label>();

        foreach (POIRo poi in pois)
        {
            Label l = poi.label;
            if (l == null)
            {
                continue;
            }

            allLabels.Add(l);

            GameObject newObj = Instantiate(POIPrefab);
            l.gameObject = newObj;
            newObj.name = "POI: " + l.name;

            newObj.transform.SetParent(canvas, false);
            newObj.transform.SetAsFirstSibling();

            POILabel checker = newObj.GetComponent<POILabel>();
            checker.SetType(poi.type);
            // The type is recorded in the shared static POIRo.loadedTypes collection; each POI
            // adds its type once per call.
            POIRo.loadedTypes.Add(poi.type);

            VisibilityChecker vis = newObj.GetComponent<VisibilityChecker>();
            vis.SetLocation(l.position);
            visibilityCheckers.Add(vis);
            // The cast throws InvalidCastException if the prefab's VisibilityChecker is not a
            // POILabel. CheckAndClusterPOIs and zoomToPoi rely on poi.marker being a POILabel.
            visibilityCheckersPOIs.Add((POILabel)vis);
            poi.marker = vis;
        }

        labelsPOIs = allLabels.ToArray();
    }

    /// <summary>
    /// The match is exact and case-sensitive. Any unlisted type, including null, gets the gondola
    /// icon.
    /// </summary>
    public Sprite GetSpriteForLift(string type) {
        if (type == "DRAG")
        {
            return dragLiftIcon;
        }
        else if (type == "CHAIR")
        {
            return chairLiftIcon;
        }
        else if (type == "ZIP")
        {
            return zipIcon;
        }
        else if (type == "TRAIN")
        {
            return trainIcon;
        }

        return gondolaIcon;
    }

    public void createLiftMarkers(Lift[] lifts, Boolean isNorthAmerican)
    {
        this.lifts = lifts;
        // destroy any that we already had
        foreach (GameObject plate in allLiftMarkers)
        {
            visibilityCheckers.Remove(plate.GetComponent<VisibilityChecker>());
            Destroy(plate);
        }
        allLiftMarkers.Clear();
        liftEntityMap.Clear();
        liftImageMap.Clear();

        // for each cursor we need to create our inspector plate
        foreach (Lift lift in lifts)
        {
            GameObject newObj = Instantiate(liftMarkerPrefab);
            allLiftMarkers.Add(newObj);
            liftEntityMap.Add(lift.id, newObj);
            // Passing true includes inactive children. Index 0 is the root's own Image if it has
            // one, so [1] is the next Image in hierarchy order.
            var images = newObj.GetComponentsInChildren<Image>(true);
            liftImageMap.Add(lift.id, images[1]);

            // parent it, reset it, and scale it properly
            newObj.transform.SetParent(canvas, false);
            newObj.transform.SetAsFirstSibling();

            Text text = newObj.GetComponentInChildren<Text>();
            text.text = lift.name;
            text.color = isNorthAmerican ? liftColorNa : liftColorNormal;

            // Without the flag only active Images are returned, so marks[1] matches images[1] only
            // when no earlier Image is inactive.
            Image[] marks = newObj.GetComponentsInChildren<Image>();
            Image image = marks[1];
            image.sprite = GetSpriteForLift(lift.liftType);

            RectTransform rt = newObj.GetComponent<RectTransform>();
            // Padding is 30 instead of the piste plate's 10, leaving room for the lift icon; a 100
            // preferred width gives 135.
            float width = 30 + text.preferredWidth * 1.05f;
            rt.sizeDelta = new Vector2(width, 20);

            VisibilityChecker checker = newObj.GetComponent<VisibilityChecker>();
            checker.SetLocation(lift.middle);
            checker.SetShouldShowDecider(new LiftShouldShowDecider(lift, width));
            visibilityCheckers.Add(checker);

            // The lift keeps its checker so other code can reach the marker from the lift.
            lift.marker = checker;
        }
    }

    public void CheckAndClusterPOIs()
    {

        // The merge radius is in screen pixels, because positions are compared after
        // WorldToScreenPoint.
        float dist = 55;

        // Old clusters are destroyed even when there are no POIs, so clusters never outlive their
        // data.
        foreach (POICluster oldCluster in poiClusters)
        {
            Destroy(oldCluster.gameObject);
        }
        poiClusters.Clear();

        if (POIRo.all == null || POIRo.all.Length == 0)
        {
            return;
        }

        List<POIRo> pois = new List<POIRo>();
        List<POIRo> cluster = new List<POIRo>();
        List<int> index = new List<int>();
        List<int> checkedIndex = new List<int>();
        List<Vector3> poisPositions = new List<Vector3>();

        foreach (POIRo poi in POIRo.all)
        {
            // Visibility is refreshed and cluster membership reset first, so only POIs that pass
            // their check this time are clustered.
            poi.marker.DoVisibilityCheck();
            ((POILabel)poi.marker).inCluster = null;
            if (poi.marker.isVisible)
            {
                pois.Add(poi);
                poisPositions.Add(Camera.main.WorldToScreenPoint(poi.label.position));
            }
        }

        // Greedy grouping by chains: index grows while it is scanned, so a POI within 55px of any
        // member joins the group. For example, screen x at 0, 40, 80 and 200 gives one group {0,
        // 40, 80}: 80 is 80px from 0 but only 40px from 40. The point at 200 stays alone and is
        // not clustered.
        for (int i = 0; i < pois.Count; i++)
        {
            if (checkedIndex.Contains(i)) { continue; }
            index.Add(i);
            for (int j = 0; j < index.Count; j++){
                // Only k greater than i is scanned, because every earlier index is already grouped
                // or was a group of its own. checkedIndex keeps each POI in at most one group.
                for (int k = i + 1; k < pois.Count; k++)
                {
                    if (checkedIndex.Contains(k)) { continue; }
                    float distPX = Vector3.Distance(poisPositions[index[j]], poisPositions[k]);
                    if (distPX < dist){
                        index.Add(k);
                        checkedIndex.Add(k);
                    }
                }
            }
            // A lone POI keeps its own marker. Members of larger groups are hidden and replaced by
            // one cluster.
            if (index.Count > 1)
            {
                foreach (int n in index)
                {
                    cluster.Add(pois[n]);
                    pois[n].marker.Hide();
                }
                CreatePOICluster(cluster);
            }
            index.Clear();
            cluster.Clear();
        }
    }

    private void CreatePOICluster(List<POIRo> pois) {

        Vector3 clusterLocation = Vector3.zero;
        int total = 0;

        // The bounds start at the first POI with zero size and grow to cover all members; pois
        // must not be empty.
        Bounds b = new Bounds(pois[0].label.position, Vector3.zero);

        foreach (POIRo poi in pois)
        {
            clusterLocation += poi.label.position;
            b.Encapsulate(poi.label.position);
            total++;
        }

        // The cluster sits at the mean world position of its members, e.g. (0,0,0) and (30,0,40)
        // give (15,0,20).
        clusterLocation = clusterLocation / total;


        Vector3 clusterScreenLocation = Camera.main.WorldToScreenPoint(clusterLocation);

        // A zero projection is treated as not placeable, as everywhere in this class. The members
        // were already hidden, so they stay hidden and no cluster is made.
        if (clusterScreenLocation == Vector3.zero)
        {
            return;
        }

        // create the cluster
        GameObject newCluster = Instantiate(POIClusterPrefab, clusterLocation, Quaternion.identity, canvas);
        // The sibling index equals the number of checkers outside the mouse-down list (piste, lift
        // and POI markers). This is the same base offset SortAndCheckLabels uses before adding the
        // POI count.
        int index = (visibilityCheckers.Count - visibilityCheckersDisableOnMouseDown.Count);
        newCluster.transform.SetSiblingIndex(index);

        POICluster cluster = newCluster.GetComponent<POICluster>();
        cluster.gameObject.transform.position = clusterScreenLocation;
        cluster.SetLocation(clusterLocation);
        // The bounding-box diagonal in world units, e.g. the two points above give size (30,0,40)
        // and a magnitude of 50.
        cluster.distanceBetweenPOIs = b.size.magnitude;
        cluster.SetPOIs(pois);
        poiClusters.Add(cluster);

    }

    public void SortAndCheckLabels()
    {
        // The POI count is needed below to offset the sibling indices, so nothing is sorted until
        // POIs have loaded.
        if (visibilityCheckers == null || POIRo.all == null) { return; }

        // determine where in overall hierarchy to start sorting
        int index = (visibilityCheckers.Count - visibilityCheckersDisableOnMouseDown.Count) + POIRo.all.Length;

        foreach (VisibilityChecker vc in visibilityCheckersDisableOnMouseDown)
        {
            // Distances are cached on each checker before sorting, so the comparer reads stored
            // values rather than recomputing them.
            vc.CalculateDistanceToCamera();
        }

        // sort labels based on distance to camera
        visibilityCheckersDisableOnMouseDown.Sort(delegate (VisibilityChecker v1, VisibilityChecker v2)
        {
            return CompareLabels(v1, v2);
        });

        // set position in hierarchy, starting with the smallest distance
        int max = visibilityCheckersDisableOnMouseDown.Count - 1;
        for (int i = 0; i < visibilityCheckersDisableOnMouseDown.Count; i++)
        {
            // The nearest label gets the highest sibling index and is drawn last, on top. With 3
            // labels and an offset of 10, the nearest goes to 12 and the farthest to 10.
            visibilityCheckersDisableOnMouseDown[i].transform.SetSiblingIndex(max - i + index);
            visibilityCheckersDisableOnMouseDown[i].DoVisibilityCheck();
        }

        // check their overlapping, starting with the closest one
        for (int i = 0; i < visibilityCheckersDisableOnMouseDown.Count; i++)
        {
            VisibilityChecker currentLabel = visibilityCheckersDisableOnMouseDown[i];

            // Because labels are visited nearest first, each one is tested only against closer
            // labels that are already settled as shown. A label hidden here does not hide anything
            // behind it.
            currentLabel.hiddenByMouseDown = isOverlappedByOther(i);
            if (currentLabel.hiddenByMouseDown)
            {
                currentLabel.Hide();
            }
        }
    }

    private bool isOverlappedByOther(int index)
    {
        for (int i = 0; i < index; i++)
        {
            // A closer label counts only if it passed its visibility check and was not itself
            // hidden by overlap.
            if (visibilityCheckersDisableOnMouseDown[i].isVisible && !visibilityCheckersDisableOnMouseDown[i].hiddenByMouseDown && visibilityCheckersDisableOnMouseDown[i].Overlaps(visibilityCheckersDisableOnMouseDown[index]))
            {
                return true;
            }
        }
        return false;
    }

    private int CompareLabels(VisibilityChecker v1, VisibilityChecker v2)
    {
        // Ascending by cached distance, so index 0 is the nearest label. Ties return 1.
        if (v1.distanceToCamera < v2.distanceToCamera)
            return -1;
        else
            return 1;
    }

    // Update is called once per frame
    public void LateUpdate()
    {
        // Every step below projects through Camera.main, so nothing runs without one.
        if (Camera.main == null)
        {
            return;
        }

        // Keys 1 to 3 fly to the first three POIs in POIRo.all and skip the rest of the frame.
        // This throws if fewer POIs are loaded.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            zoomToPoi(POIRo.all[0].id);
            return;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            zoomToPoi(POIRo.all[1].id);
            return;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            zoomToPoi(POIRo.all[2].id);
            return;
        }


        // While the countdown is above 1, labels are hidden every frame, as they are on a mouse
        // press.
        if (Input.GetMouseButtonDown(0) || settleCam > 1)
        {
            HideAdditionalLabels();
        }
        // Runs on release, or on the single frame the countdown reads 1. Clustering happens before
        // sorting, so the clusters exist when the sort runs.
        if (Input.GetMouseButtonUp(0) || settleCam == 1)
        {
            CheckAndClusterPOIs();
            SortAndCheckLabels();
        }

        // The countdown only decreases below this point, so it holds while loading is in progress
        // and the hiding above repeats each frame.
        if (terrain.IsLoadingInProgress()) { return; }
        // Markers are repositioned only when the camera moved or the countdown is still running,
        // so a still camera costs nothing here.
        if( settleCam > 0 || MyCameraController.Instance.didMoveSinceLastFrame) { 

            if (settleCam > 0)
            {
                settleCam--;
            }

            // pistes
            if (slopes != null)
            {
                for (int i = 0; i < slopes.Length; i++)
                {
                    Slope slope = slopes[i];
                    if (slope.isConnector) { continue; }
                    if (slope.shortName != string.Empty)
                    {
                        for (int j = 0; j < slope.segments.Length; j++)
                        {
                            Segment segment = slope.segments[j];

                            // Every non-connector segment was given a plate by createPistePlates,
                            // so this lookup expects the same slopes array. A missing id throws
                            // KeyNotFoundException.
                            GameObject pistePlate = pisteEntityMap[segment.id];
                            Vector3 platePosition = Camera.main.WorldToScreenPoint(segment.middle);

                            if (platePosition != Vector3.zero)
                            {
                                pistePlate.SetActive(true);
                                pistePlate.transform.position = platePosition;
                            }
                            else
                            {
                                pistePlate.SetActive(false);
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < slope.segments.Length; j++)
                        {
                            Segment segment = slope.segments[j];

                            GameObject pistePlate = pisteEntityMap[segment.id];
                            Vector3 platePosition = Camera.main.WorldToScreenPoint(segment.middle);

                            if (platePosition != Vector3.zero)
                            {
                                pistePlate.SetActive(true);
                                pistePlate.transform.position = platePosition;

                                Vector3 fPos = Camera.main.WorldToScreenPoint(segment.middleStart);
                                // Screen depth is dropped so the angle comes from the on-screen
                                // direction of the segment only.
                                fPos.z = 0;
                                Vector3 tPos = Camera.main.WorldToScreenPoint(segment.middleEnd);
                                tPos.z = 0;

                                // For example, a segment pointing right on screen gives
                                // FromToRotation of 270 degrees about z, and adding 90 gives 0, so
                                // the plate lies flat and reads left to right.
                                Quaternion fromTo = Quaternion.FromToRotation(Vector3.up, tPos - fPos) * deg90Rotate;

                                Vector3 ft = fromTo.eulerAngles;
                                // A y of 180 from eulerAngles is set to 0 and the rotation
                                // rebuilt, so the plate stays in the screen plane.
                                if (ft.y == 180)
                                {
                                    ft = new Vector3(ft.x, 0, ft.z);
                                    fromTo = Quaternion.Euler(ft);
                                }

                                // Angles between 90 and 270 would show the text upside down. A
                                // segment pointing left gives 90 + 90 = 180, which the extra
                                // half-turn brings to 0.
                                if (ft.z > 90 && ft.z < 270)
                                {
                                    fromTo *= deg180Rotate;
                                }

                                pistePlate.transform.rotation = fromTo;
                            }
                            else
                            {
                                pistePlate.SetActive(false);
                            }
                        }
                    }
                }
            }
            // lifts
            if (lifts != null)
            {
                for (int i = 0; i < lifts.Length; i++)
                {
                    Lift lift = lifts[i];
                    GameObject liftPlate = liftEntityMap[lift.id];
                    Vector3 platePosition = Camera.main.WorldToScreenPoint(lift.middle);
                    if (platePosition != Vector3.zero)
                    {
                        liftPlate.SetActive(true);

                        Image image = liftImageMap[lift.id];

                        liftPlate.transform.position = platePosition;

                        Vector3 fPos = Camera.main.WorldToScreenPoint(lift.middleStart);
                        fPos.z = 0;
                        Vector3 tPos = Camera.main.WorldToScreenPoint(lift.middleEnd);
                        tPos.z = 0;

                        Quaternion fromTo = Quaternion.FromToRotation(Vector3.up, tPos - fPos) * deg90Rotate;

                        Vector3 ft = fromTo.eulerAngles;
                        if (ft.y == 180)
                        {
                            ft = new Vector3(ft.x, 0, ft.z);
                            fromTo = Quaternion.Euler(ft);
                        }

                        // The flag records whether the half-turn was applied. The icon's x scale
                        // is then made negative when it was applied and positive when not,
                        // mirroring the icon to match.
                        bool negative = true;
                        if (ft.z > 90 && ft.z < 270)
                        {
                            fromTo *= deg180Rotate;
                            negative = false;
                        }
                        // The scale is flipped only when its sign disagrees with the flag, so
                        // repeated frames leave a correct icon unchanged.
                        if ((negative == false && image.transform.localScale.x > 0) || (negative == true && image.transform.localScale.x < 0))
                        {
                            image.transform.localScale = new Vector3(-image.transform.localScale.x, image.transform.localScale.y, image.transform.localScale.z);
                        }

                        liftPlate.transform.rotation = fromTo;
                    }
                    else
                    {
                        liftPlate.SetActive(false);
                    }
                }
            }

            // labels
            if (labelsSettlementAreas != null)
            {
                // Settlement and peak labels are only moved, never rotated.
                for (int i = 0; i < labelsSettlementAreas.Length; i++)
                {
                    Label label = labelsSettlementAreas[i];
                    Vector3 platePosition = Camera.main.WorldToScreenPoint(label.position);
                    if (platePosition != Vector3.zero)
                    {
                        label.gameObject.SetActive(true);
                        label.gameObject.transform.position = platePosition;
                    }
                    else
                    {
                        label.gameObject.SetActive(false);
                    }
                }
            }
            // labels
            if (labelsPeaks != null)
            {
                for (int i = 0; i < labelsPeaks.Length; i++)
                {
                    Label label = labelsPeaks[i];
                    Vector3 platePosition = Camera.main.WorldToScreenPoint(label.position);
                    if (platePosition != Vector3.zero)
                    {
                        label.gameObject.SetActive(true);
                        label.gameObject.transform.position = platePosition;
                    }
                    else
                    {
                        label.gameObject.SetActive(false);
                    }
                }
            }
            // POIS 
            UpdatePositionOfPOIs();
            // Clusters are moved from their stored world location in the same way as POI labels.
            UpdatePositionOfPOIClusters();
        }
    }

    /// <summary>
    /// Uses the same rule as the other markers: a zero projection deactivates the label, and any
    /// other projection shows it and moves it there.
    /// </summary>
    public void UpdatePositionOfPOIs()
    {
        if (labelsPOIs != null)
        {
            for (int i = 0; i < labelsPOIs.Length; i++)
            {
                Label label = labelsPOIs[i];
                Vector3 platePosition = Camera.main.WorldToScreenPoint(label.position);
                if (platePosition != Vector3.zero)
                {
                    label.gameObject.SetActive(true);
                    label.gameObject.transform.position = platePosition;
                }
                else
                {
                    label.gameObject.SetActive(false);
                }
            }
        }
    }

    public void UpdatePositionOfPOIClusters()
    {
        if (poiClusters != null)
        {
            for (int i = 0; i < poiClusters.Count; i++)
            {
                POICluster cluster = poiClusters[i];
                Vector3 platePosition = Camera.main.WorldToScreenPoint(cluster.location);
                if (platePosition != Vector3.zero)
                {
                    cluster.gameObject.SetActive(true);
                    cluster.gameObject.transform.position = platePosition;
                }
                else
                {
                    cluster.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Only piste and lift plates are toggled here. Other labels are handled by the hiding and
    /// sorting pass.
    /// </summary>
    public void MapChangedEnabledState(bool enabled)
    {

        foreach (var kvp in pisteEntityMap)
        {
            kvp.Value.SetActive(enabled);
        }
        foreach (var kvp in liftEntityMap)
        {
            kvp.Value.SetActive(enabled);
        }
        if (enabled)
        {
            // Restarting the countdown at 2 gives one hiding frame and then a recluster and sort
            // once the map is shown again.
            settleCam = 2;
        }

        // Invoke finds the method by its string name, so renaming SortAndCheckLabels silently
        // breaks this delayed call.
        Invoke("SortAndCheckLabels", 0.3f);
    }

    /// <summary>
    /// Piste and lift plates stay visible. Only the labels that SortAndCheckLabels or
    /// CheckAndClusterPOIs will rebuild are hidden.
    /// </summary>
    public void HideAdditionalLabels()
    {
        foreach (VisibilityChecker vc in visibilityCheckersDisableOnMouseDown)
        {
            vc.Hide();
        }

        foreach (POILabel vp in visibilityCheckersPOIs)
        {
            vp.Hide();
        }

        foreach (POICluster cluster in poiClusters)
        {
            cluster.Hide();
        }
    }

    public void UpdateLabels()
    {
        // A value of 3 gives two hiding frames before the frame that reclusters and sorts,
        // provided no loading is in progress.
        settleCam = 3;
    }

    private void MovePersonPointerToLocation(GameObject personPointer, float lat, float lon)
    {
        personPointer.transform.position = terrain.GetScreenPosFromLatLon(lat, lon, 0);
    }

    public void zoomToPoi(string poiId)
    {
        // Linear search by id that stops at the first match. An unknown id does nothing.
        POIRo target = null;
        foreach (POIRo p in POIRo.all)
        {
            if (p.id.Equals(poiId))
            {
                target = p;
                break;
            }
        }
        if (target != null)
        {
            ((POILabel)target.marker).Highlight();

            // The flight targets the marker's stored world location rather than the label's
            // position.
            MyCameraController.FlyToPoint(target.marker.location, 100f);
        }
    }

    /// <summary>
    /// Hut and lodge share one icon. Any unlisted type, including null, gets the generic icon.
    /// </summary>
    public Sprite GetSpriteForPOIType(string type)
    {
        if (type == "toilet")
        {
            return sprPOIToilet;
        }
        else if (type == "parking")
        {
            return sprPOIParking;
        }
        else if (type == "hut" || type == "lodge")
        {
            return sprPOIHut;
        }
        else if (type == "busstop")
        {
            return sprPOIBus;
        }
        else if (type == "webcam")
        {
            return sprPOIWebcam;
        }
        else if (type == "more")
        {
            return sprPOIMore;
        }

        return sprPOIOther;
    }

    /// <summary>
    /// Follows the same type mapping as GetSpriteForPOIType and returns the matching highlighted
    /// sprite.
    /// </summary>
    public Sprite GetHighlightedSpriteForPOIType(string type)
    {
        if( type == "toilet") { 
            return sprPOIToiletHighlight;
        }
        else if (type == "parking")
        {
            return sprPOIParkingHighlight;
        }
        else if (type == "hut" || type == "lodge" )
        {
            return sprPOIHutHighlight;
        }
        else if (type == "busstop")
        {
            return sprPOIBusHighlight;
        }
        else if (type == "webcam")
        {
            return sprPOIWebcamHighlight;
        }
        else if (type == "more")
        {
            return sprPOIMoreHighlight;
        }

        return sprPOIOtherHighlight;
    }

    /// <summary>
    /// Only the flag is set on every registered checker. This method starts no visibility check
    /// itself.
    /// </summary>
    public void UpdateAllVisibilityCheckers()
    {
        foreach (VisibilityChecker vc in visibilityCheckers)
        {
            vc.shouldCheck = true;
        }
    }
}
