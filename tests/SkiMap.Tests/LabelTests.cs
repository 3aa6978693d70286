/*
 * Exercises the map's labels for lifts, slopes, peaks, towns and POIs. It covers when each label
 * is shown, how POIs cluster, how line drawing pauses out of view, the filter menu, highlights and
 * overlap between plates. It also checks the tables from ratings and types to colours, names and
 * sprites. Most tests place the camera with View and read VisibilityChecker.isVisible. Area data
 * is edited by string replacement in FakeDataSource.AREA_JSON for one load and put back in
 * finally. The Benchmark03 spawner and the snow anti-aliasing run on their own, without loading
 * the map.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vectrosity;
using Xunit;

public class LabelTests
{
    // Loads the sample with poi-6 (a lodge) moved next to poi-1 to poi-3 at the top of the gondola.
    static void LoadWithLodgeAt(string place = "\"lat\":46.51962,\"lon\":0.0376")
    {
        string good = FakeDataSource.AREA_JSON;
        // The replaced text must match the sample exactly; otherwise Replace changes nothing and
        // the lodge stays where it was.
        FakeDataSource.AREA_JSON = good.Replace("\"lat\":46.47646,\"lon\":0.01764", place);
        try
        {
            Map.Load(1);
        }
        finally
        {
            FakeDataSource.AREA_JSON = good;
        }
    }

    // Puts the camera at target + offset looking at target, runs frames, then lets the mouse up so
    // the map re-clusters POIs and re-sorts town and peak labels.
    static void View(Vector3 target, Vector3 offset, float fieldOfView = 60)
    {
        Camera.main.fieldOfView = fieldOfView;
        Map.Camera.position = target + offset;
        Map.Camera.rotation = Quaternion.LookRotation(-offset);
        Map.Run(0.5f);
        Input.ReleaseMouseButton(0);
        Map.Run(0.1f);
    }

    static POILabel Poi(int index)
    {
        return (POILabel)POIRo.all[index].marker;
    }

    static float ScreenDistance(int poi1, int poi2)
    {
        Camera camera = Camera.main;
        // Measured in screen pixels between label anchors, the unit of the 55 px clustering rule.
        return Vector2.Distance(camera.WorldToScreenPoint(POIRo.all[poi1].label.position), camera.WorldToScreenPoint(POIRo.all[poi2].label.position));
    }

    [Fact]
    public void LabelsShowOnlyInViewUnhiddenNearAndNearestFirst()
    {
        Map.Load();
        VisibilityChecker lift = Lift.all[4].marker, slope = Slope.all[4].markers[0];
        Assert.True(lift.isVisible && slope.isVisible);
        // Turning to yaw 180 looks away from both labels, and half a second lets the check run.
        Map.Camera.rotation = Quaternion.Euler(30, 180, 0);
        Map.Run(0.5f);
        Assert.False(lift.isVisible || slope.isVisible);

        // Near the ground with a ridge between the camera and the lift.
        Vector3 behindRidge = new Vector3(136, 21, 312) - lift.location;
        View(lift.location, behindRidge);
        Assert.False(lift.isVisible);
        View(lift.location, behindRidge + Vector3.up * 60);
        Assert.True(lift.isVisible);

        // Far off but zoomed in, so the names are as long on screen as from the start (176 away).
        Vector3 back = Quaternion.Euler(30, 0, 0) * new Vector3(0, 0, -1);
        foreach (VisibilityChecker name in new[] { lift, slope })
        {
            // d·tan(fov/2) is about 101.6 for 780 at 14.85° and for 820 at 14.12°, equal to
            // 176·tan 30°. On-screen size is therefore the same and only the distance differs: 780
            // is kept and 820 dropped.
            View(name.location, back * 780, 14.85f);
            Assert.True(name.isVisible);
            View(name.location, back * 820, 14.12f);
            Assert.False(name.isVisible);
        }
        // At 400 with the default 60° the product is about 231, so names are under half their
        // starting length on screen, and the lift is hidden.
        View(lift.location, back * 400);
        Assert.False(lift.isVisible);
        // Seen along its line from beyond its top, a lift or a slope's segment is short on screen though long in depth.
        Slope waldroute = Slope.all.Single(s => s.id == "slope-5");
        foreach ((List<Vector3> points, Vector3 middle, VisibilityChecker name, float away, float up) in new[] {
            (Lift.all[0].points, Lift.all[0].middle, Lift.all[0].marker, 80f, 15f),
            (waldroute.segments[0].points, waldroute.segments[0].middle, waldroute.markers[0], 90f, 10f) })
        {
            // top is the highest point and bottom whichever end is not top, so the camera sits
            // beyond the top along the line, raised by up.
            Vector3 top = points.OrderBy(p => p.y).Last(), bottom = points[0] == top ? points[points.Count - 1] : points[0];
            View(middle, top + (top - bottom).normalized * away + Vector3.up * up - middle);
            Assert.False(name.isVisible);
        }

        MountainLabel[] peaks = Map.All<MountainLabel>();
        MountainLabel near = peaks.Single(p => p.name == "Brannhorn"), far = peaks.Single(p => p.name == "Kesselspitz");
        // On the line through a peak's and a town's anchors: beyond the peak, the peak hides the town; between
        // them, facing the town, the peak behind the camera hides nothing.
        CityLabel town = Map.All<CityLabel>().Single(c => c.name == "Sulzweil");
        // A 60-unit step from town towards peak. The first view stands beyond the peak looking
        // back; the second stands 60 short of the peak, facing the town.
        Vector3 line = (near.location - town.location).normalized * 60;
        View(near.location - Vector3.up, line);
        Assert.False(near.hiddenByMouseDown);
        Assert.True(town.hiddenByMouseDown);
        View(town.location - Vector3.up, near.location - town.location - line);
        Assert.True(town.isVisible && !town.hiddenByMouseDown);

        foreach (VisibilityChecker label in new VisibilityChecker[] { far, Map.All<CityLabel>().Single(c => c.name == "Lindraval") })
        {
            (float alpha, int font) close = SizeFrom(label, 120), away = SizeFrom(label, 420);
            Assert.InRange(away.alpha, 0, close.alpha - 0.2f);
            Assert.InRange(away.font, 1, close.font - 3);
        }
    }

    static (float alpha, int font) SizeFrom(VisibilityChecker label, float distance)
    {
        // A fixed viewing direction, so only distance changes between calls; the label must be
        // visible for its size to count.
        View(label.location, new Vector3(0.5f, 0.8f, -0.3f).normalized * distance);
        Assert.True(label.isVisible);
        CityLabel town = label as CityLabel;
        // Towns report their name text's font size and peaks the first Text among their children.
        return town != null ? (town.alpha, town.txtName.fontSize) : (((MountainLabel)label).alpha, label.GetComponentsInChildren<Text>()[0].fontSize);
    }

    [Fact]
    public void NearPoisJoinOneMarkerOfAtMostThreeIcons()
    {
        LoadWithLodgeAt();
        // Looking straight down from 150 up, the four POIs gather into one cluster and their own
        // labels hide.
        View(POIRo.all[1].label.position, new Vector3(0, 150, 1));

        POICluster cluster = Map.All<POICluster>().Single();
        Assert.All(new[] { 0, 1, 2, 5 }, i => Assert.Same(cluster, Poi(i).inCluster));
        Assert.All(new[] { 0, 1, 2, 5 }, i => Assert.False(Poi(i).isVisible));
        string[] icons = cluster.GetComponentsInChildren<POILabel>().Select(p => p.type).ToArray();
        // At most three icons: two distinct types from the four members, then a trailing "more".
        Assert.Equal(3, icons.Length);
        Assert.Equal("more", icons[2]);
        Assert.Subset(new HashSet<string> { "hut", "toilet", "webcam", "lodge" }, new HashSet<string>(icons.Take(2)));
        Assert.NotEqual(icons[0], icons[1]);

        // From 40 up the two POIs are at least 56 px apart, past the 55 px rule, and no cluster
        // remains.
        View(POIRo.all[3].label.position, new Vector3(0, 40, 0.1f));
        Assert.InRange(ScreenDistance(3, 4), 56, 500);
        Assert.Empty(Map.All<POICluster>());
        Assert.True(Poi(3).isVisible && Poi(4).isVisible);
        Assert.Null(Poi(3).inCluster);
    }

    [Fact]
    public void LinesOutOfViewAreSwitchedOffAndDrawnAgainOnceTheCameraRests()
    {
        Map.Load();
        VectorLine[] lines = Slope.all.SelectMany(s => s.lines).Concat(Lift.all.Select(l => l.line)).ToArray();
        VectorLine seen = Slope.all[4].lines[0];
        Quaternion start = Map.Camera.rotation;
        // Pitch -80 points the camera upwards, away from every line.
        Map.Camera.rotation = Quaternion.Euler(-80, 0, 0);
        Engine.RunFrame();
        // The pass after a move switches off every line out of view, and they stay off at rest.
        Assert.All(lines, l => Assert.False(l.active));
        Map.Run(0.5f);
        Assert.All(lines, l => Assert.False(l.active));

        Map.Camera.rotation = start;
        Engine.RunFrame();
        Assert.True(seen.active);
        int draws = seen.drawCount;
        Map.Camera.rotation = start * Quaternion.Euler(0, 1, 0);
        Engine.RunFrame();
        // Fewer than 250 lines: each moving frame draws every line that is on.
        Assert.Equal(draws + 1, seen.drawCount);
        Map.Run(1);
        // Once the camera rests, the queued lines are drawn, then nothing more.
        int rested = seen.drawCount;
        Assert.InRange(rested, draws + 2, draws + 4);
        Map.Run(1);
        Assert.Equal(rested, seen.drawCount);
    }

    [Fact]
    public void FilterMenuOpensClosesAndTogglesSlopesPoisAndLifts()
    {
        Map.Load();
        MenuButton[] buttons = Map.All<MenuButton>();
        // One slope button per rating 0–4 and one POI button per distinct POI type.
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, buttons.Where(b => b.buttonType == MenuButton.Type.Slope).Select(b => b.rating).OrderBy(r => r));
        Assert.Equal(POIRo.all.Select(p => p.type).Distinct().OrderBy(t => t), buttons.Where(b => b.buttonType == MenuButton.Type.POI).Select(b => b.type).OrderBy(t => t));

        // Closed at load; its toggle stays outside the faded group, so one tap opens it and another closes it.
        CanvasGroup group = Menu.Instance.rtMenuParent.GetComponent<CanvasGroup>();
        GameObject toggle = Map.All<GameObject>().Single(o => o.name == "MenuToggle");
        Assert.Equal(0, group.alpha);
        Assert.Null(toggle.GetComponentInParent<CanvasGroup>());
        Map.Tap(toggle);
        Map.Run(1);
        Assert.Equal(1, group.alpha);
        // Slope ratings fill the first row of five, POI types the rows below, from x -400 to 0.
        IEnumerable<Vector2> grid = Enumerable.Range(0, buttons.Length).Select(i => new Vector2(-100 * (4 - i % 5), -100 * (i / 5 + 1)));
        Assert.Equal(grid.OrderBy(p => p.y).ThenBy(p => p.x), buttons.Select(b => b.GetComponent<RectTransform>().anchoredPosition).OrderBy(p => p.y).ThenBy(p => p.x));
        Map.Tap(toggle);
        Map.Run(1);
        Assert.Equal(0, group.alpha);
        // Closed, every button collapses to y = 0.
        Assert.All(buttons, b => Assert.Equal(0, b.GetComponent<RectTransform>().anchoredPosition.y));

        MenuButton routes = buttons.Single(b => b.buttonType == MenuButton.Type.Slope && b.rating == 4);
        VisibilityChecker plate = Slope.all[4].markers[0];
        Color32 colour = Slope.all[4].lines[0].GetColor(0);
        routes.OnPointerDown(new PointerEventData(null));
        Map.Run(1);
        // A filtered rating keeps the line's RGB but drops alpha to 51 and hides its marker; a
        // second press restores both.
        Assert.Equal(new Color32(colour.r, colour.g, colour.b, 51), Slope.all[4].lines[0].GetColor(0));
        Assert.False(plate.isVisible);
        routes.OnPointerDown(new PointerEventData(null));
        Map.Run(1);
        Assert.Equal(colour, Slope.all[4].lines[0].GetColor(0));
        Assert.True(plate.isVisible);

        // The menu makes no lift buttons; one button is turned into a drag lift button.
        MenuButton drag = buttons.Single(b => b.type == "parking");
        drag.SetButtonType(MenuButton.Type.Lift, "DRAG");
        Map.Run(1);
        Assert.True(Lift.all[2].marker.isVisible);
        drag.OnPointerDown(new PointerEventData(null));
        Map.Run(1);
        // The filtered lift's line goes to black at alpha 26 and its marker hides; pressing again
        // brings alpha back to 255.
        Assert.Equal(new Color32(0, 0, 0, 26), Lift.all[2].line.GetColor(0));
        Assert.False(Lift.all[2].marker.isVisible);
        drag.OnPointerDown(new PointerEventData(null));
        Map.Run(1);
        Assert.Equal(new Color32(0, 0, 0, 255), Lift.all[2].line.GetColor(0));
        Assert.True(Lift.all[2].marker.isVisible);

        View(POIRo.all[6].label.position, new Vector3(0, 60, 1));
        Assert.True(Poi(6).isVisible);
        MenuButton rental = buttons.Single(b => b.type == "rental");
        rental.OnPointerDown(new PointerEventData(null));
        // The rental filter hides that POI at the next camera view, and toggling back shows it
        // again.
        View(POIRo.all[6].label.position, new Vector3(0, 61, 1));
        Assert.False(Poi(6).isVisible);
        rental.OnPointerDown(new PointerEventData(null));
        View(POIRo.all[6].label.position, new Vector3(0, 60, 1));
        Assert.True(Poi(6).isVisible);
    }

    [Fact]
    public void PoiButtonsStartTheRowBelowASixthRating()
    {
        string good = FakeDataSource.AREA_JSON;
        // Turns the connector slope's rating into 5, so a sixth rating button appears.
        FakeDataSource.AREA_JSON = good.Replace("\"rating\":1,\"isConnector\":true", "\"rating\":5,\"isConnector\":true");
        try
        {
            Map.Load(1);
        }
        finally
        {
            FakeDataSource.AREA_JSON = good;
            // loadedRatings is static and would otherwise keep 5 for later tests.
            Slope.loadedRatings.Remove(5);
        }
        Map.Tap(Map.All<GameObject>().Single(o => o.name == "MenuToggle"));
        Map.Run(1);
        MenuButton[] buttons = Map.All<MenuButton>();
        float lowestSlopeRow = buttons.Where(b => b.buttonType == MenuButton.Type.Slope).Min(b => b.GetComponent<RectTransform>().anchoredPosition.y);
        // The sixth rating wraps to the second row at y = -200, pushing the POI rows below it.
        Assert.Equal(-200, lowestSlopeRow);
        Assert.All(buttons.Where(b => b.buttonType == MenuButton.Type.POI), b => Assert.True(b.GetComponent<RectTransform>().anchoredPosition.y < lowestSlopeRow));
    }

    [Fact]
    public void SlopeLiftAndPoiFlash()
    {
        LoadWithLodgeAt();
        View(POIRo.all[1].label.position, new Vector3(0, 150, 1));
        POILabel toilet = Poi(1);
        // The toilet sits inside the cluster, so its flash shows on the cluster's copy of the
        // icon, while the hidden label stays dark.
        GameObject clusterFlash = toilet.inCluster.GetComponentsInChildren<POILabel>().Single(p => p.type == "toilet").imgFlashOverlay.gameObject;
        toilet.Highlight();
        List<bool> flashes = new List<bool>();
        for (int frame = 0; frame < 45; frame++)
        {
            Engine.RunFrame();
            flashes.Add(clusterFlash.activeSelf);
        }
        Assert.Contains(true, flashes);
        // The flash turns on and then off again within 45 frames.
        Assert.Contains(false, flashes.SkipWhile(on => !on));
        Assert.False(toilet.imgFlashOverlay.gameObject.activeSelf);

        VectorLine slope = Slope.all[1].lines[1], lift = Lift.all[0].line;
        Color32 slopeColour = slope.GetColor(0), liftColour = lift.GetColor(0);
        float width = slope.GetWidth(0);
        SlopeAndLiftManager manager = CreateTerrain.Instance.slopeAndLiftManager;
        manager.zoomToSlope("slope-2");
        manager.zoomToLift("lift-1");
        CreateTerrain.Instance.markerManager.zoomToPoi("poi-7");
        GameObject poiFlash = Poi(6).imgFlashOverlay.gameObject;
        flashes.Clear();
        for (int frame = 0; frame < 14; frame++)
        {
            Engine.RunFrame();
            flashes.Add(poiFlash.activeSelf);
        }
        // Within 14 frames the slope is wider (up to highlightWidth) and reddish, and the lift
        // greenish; after 10 s colours and width are back to what they were.
        Assert.InRange(slope.GetWidth(0), width + 1, manager.highlightWidth);
        Assert.InRange(slope.GetColor(0).r, 150, 255);
        Assert.InRange(lift.GetColor(0).g, 150, 255);
        Map.Run(10);
        Assert.Equal(slopeColour, slope.GetColor(0));
        Assert.Equal(liftColour, lift.GetColor(0));
        Assert.Equal(width, slope.GetWidth(0));
        Assert.Contains(true, flashes);
        Assert.False(poiFlash.activeSelf);
    }

    [Fact]
    public void Benchmark03SpawnsTextMeshProOrTextMeshLabels()
    {
        Engine.Reset();
        new GameObject("Pro").AddComponent<Benchmark03>();
        Benchmark03 mesh = new GameObject("Mesh").AddComponent<Benchmark03>();
        mesh.SpawnType = 1;
        mesh.NumberOfNPC = 3;
        mesh.TheFont = Resources.Load<Font>("Arial");
        Engine.RunFrame();

        // Default settings spawn twelve TextMeshPro objects; the spawner set to type 1 makes three
        // TextMesh objects using its font and that font's material.
        TextMeshPro[] pros = Object.FindObjectsOfType<TextMeshPro>();
        Assert.Equal(12, pros.Length);
        Assert.All(pros, t => Assert.Equal("@", t.text));
        TextMesh[] meshes = Object.FindObjectsOfType<TextMesh>();
        Assert.Equal(3, meshes.Length);
        Assert.All(meshes, t => Assert.Equal("@", t.text));
        Assert.All(meshes, t => Assert.Same(mesh.TheFont, t.font));
        Assert.All(meshes, t => Assert.Same(mesh.TheFont.material, t.GetComponent<Renderer>().sharedMaterial));
    }

    static void Place(Component label, string backing, float x, float y)
    {
        RectTransform rect = (RectTransform)label.transform.Find(backing);
        rect.position = new Vector3(x, y, 0);
        // Each backing gets a fixed 40×20 size, so overlap depends only on the positions set.
        rect.sizeDelta = new Vector2(40, 20);
    }

    [Fact]
    public void LabelsOverlapOnAnyOfTheirPlates()
    {
        Map.Load(0.2f);
        MountainLabel[] peaks = Map.All<MountainLabel>();
        MountainLabel a = peaks[0], b = peaks[1];
        CityLabel town = Map.All<CityLabel>().Single(c => c.name == "Lindraval");
        // Puts all five backings back in far-apart places before each case.
        void Apart()
        {
            Place(a, "BackingMaskName", 100, 100);
            Place(a, "BackingMaskAltitude", 100, 300);
            Place(b, "BackingMaskName", 500, 100);
            Place(b, "BackingMaskAltitude", 500, 300);
            Place(town, "BackingMaskName", 900, 900);
        }
        Apart();
        Assert.False(a.Overlaps(b) || b.Overlaps(a) || a.Overlaps(town) || town.Overlaps(a));
        // In turn: name on name, b's altitude on a's name, altitude on altitude, and the town's
        // only plate on a's altitude. Each overlap holds in both directions.
        Place(b, "BackingMaskName", 130, 110);
        Assert.True(a.Overlaps(b) && b.Overlaps(a));
        Apart();
        Place(b, "BackingMaskAltitude", 110, 90);
        Assert.True(a.Overlaps(b) && b.Overlaps(a));
        Apart();
        Place(b, "BackingMaskAltitude", 110, 310);
        Assert.True(a.Overlaps(b) && b.Overlaps(a));
        Apart();
        Place(town, "BackingMaskName", 90, 290);
        Assert.True(a.Overlaps(town) && town.Overlaps(a));
    }

    // A chain of POIs whose ends are more than 55 px apart, each within 55 px of the middle one.
    [Theory]
    [InlineData("\"lat\":46.51962,\"lon\":0.0376", 80, 0, 1, 5)]
    [InlineData("\"lat\":46.51992,\"lon\":0.036775", 45, 0, 5, 1)]
    public void PoisChainIntoOneCluster(string lodge, float height, int end, int middle, int otherEnd)
    {
        LoadWithLodgeAt(lodge);
        // The two lodge positions and camera heights give two chain shapes, and a different POI is
        // the middle one in each.
        View(POIRo.all[1].label.position, new Vector3(0, height, 0.1f));
        Assert.InRange(ScreenDistance(end, otherEnd), 56, 200);
        Assert.InRange(ScreenDistance(end, middle), 1, 54);
        Assert.InRange(ScreenDistance(middle, otherEnd), 1, 54);
        Assert.NotNull(Poi(end).inCluster);
        Assert.All(new[] { middle, otherEnd }, i => Assert.Same(Poi(end).inCluster, Poi(i).inCluster));
    }

    [Fact]
    public void RatingsHaveColoursAndNames()
    {
        Map.Load(0);
        CreateTerrain terrain = CreateTerrain.Instance;
        Color green = new Color32(14, 255, 12, 255);
        // Ratings 5 and -1 fall back to the green colour and share the "Sonstige" name with rating
        // 4.
        Color[] colours = { green, Color.blue, new Color32(255, 56, 56, 255), Color.black, new Color32(233, 111, 12, 255), green, green };
        string[] names = { "Grün", "Blau", "Rot", "Schwarz", "Sonstige", "Sonstige", "Sonstige" };
        int[] ratings = { 0, 1, 2, 3, 4, 5, -1 };
        Assert.Equal(colours, ratings.Select(terrain.GetColourForRating));
        Assert.Equal(names, ratings.Select(Slope.GetNameForRating));
    }

    [Fact]
    public void LiftTypesHaveNamesAndIcons()
    {
        Map.Load(0);
        string[] types = { "GONDOLA", "CHAIR", "DRAG", "ZIP", "TRAIN", "CABLE" };
        Assert.Equal(new[] { "Gondel", "Sessel", "Schlepp", "Lift", "Lift", "Lift" }, types.Select(Lift.GetNameForType));
        // ZIP, TRAIN and CABLE share the generic name, and CABLE borrows the gondola sprite.
        Assert.Equal(new[] { "gondola", "chair", "drag", "zip", "train", "gondola" }, types.Select(t => CreateTerrain.Instance.markerManager.GetSpriteForLift(t).name));
    }

    [Fact]
    public void PoiTypesHaveIcons()
    {
        Map.Load(0);
        MarkerManager markers = CreateTerrain.Instance.markerManager;
        string[] types = { "hut", "lodge", "toilet", "parking", "busstop", "webcam", "more", "rental" };
        // lodge shares the hut sprite, busstop uses "bus" and rental "other"; each highlighted
        // sprite adds "Highlight" to the name.
        string[] icons = { "hut", "hut", "toilet", "parking", "bus", "webcam", "more", "other" };
        Assert.Equal(icons, types.Select(t => markers.GetSpriteForPOIType(t).name));
        Assert.Equal(icons.Select(i => i + "Highlight"), types.Select(t => markers.GetHighlightedSpriteForPOIType(t).name));
    }

    [Fact]
    public void GroundIsPaintedSnowAndPistes()
    {
        Map.Load(1);
        AreaRo area = JsonUtility.FromJson<AreaRo>(FakeDataSource.AREA_JSON);
        int[] metres = CreateTerrain.Instance.decompress(area.elevation).metres;
        float[,,] ground = Map.All<Terrain>().Single().terrainData.GetAlphamaps(0, 0, 512, 512);
        // top is the flat index of the highest sample. Its remainder and quotient by 512 index the
        // 512×512 alphamap, where layer 0 must be at least 0.9.
        int top = System.Array.IndexOf(metres, metres.Max());
        Assert.InRange(metres[top], 160000, 199999);
        Assert.InRange(ground[top % 512, top / 512, 0], 0.9f, 1f);

        // The middle of slope-4's piste outline, between its second point and the one opposite.
        LatLonRo[] outline = new UpdateSlopesAndLiftsJob().decompressPointList(area.slopes[3].polygons[0].outer);
        // The midpoint between outline points 1 and 6 is scaled into the grid by its fraction of
        // the boundary times 513. There, layer 1 is 0.97 and layer 0 is 0.
        float lat = (outline[1].lat + outline[6].lat) / 2, lon = (outline[1].lon + outline[6].lon) / 2;
        int across = (int)((lon - area.boundary.leftLon) / (area.boundary.rightLon - area.boundary.leftLon) * 513);
        int down = (int)((area.boundary.topLat - lat) / (area.boundary.topLat - area.boundary.bottomLat) * 513);
        Assert.Equal(0.97f, ground[across, down, 1]);
        Assert.Equal(0f, ground[across, down, 0]);
    }

    // Rows are z, columns x: '#' 1 (piste), 'o' 0.5, '+' 0.3, '.' 0.
    static float[,] Snow(string rows)
    {
        float[,] grid = new float[7, 7];
        string[] lines = rows.Split('|');
        for (int z = 0; z < lines.Length; z++)
        {
            for (int x = 0; x < lines[z].Length; x++)
            {
                // Rows shorter than 7 leave the remaining cells at 0, and '.' maps to 0 through
                // the default case.
                grid[z, x] = "#o+.".IndexOf(lines[z][x]) switch { 0 => 1, 1 => 0.5f, 2 => 0.3f, _ => 0 };
            }
        }
        return grid;
    }

    [Theory]
    [InlineData(".......|.#.....|..#....|...#...", ".......|.#o+...|.o#o...|.+o#...")]
    [InlineData(".......|...#...|..#....|.#.....", ".......|.+o#...|.o#o...|.#o+...")]
    public void SnowEdgesAreSoftenedInTwoRims(string piste, string softened)
    {
        // A bare 7×7 job with no map, whose two passes soften the piste's edges in place.
        UpdateSlopesAndLiftsJob job = new UpdateSlopesAndLiftsJob { terrainHeightMapWidth = 7, terrainHeightMapHeight = 7 };
        float[,] snow = Snow(piste);
        job.antiAliasSnow(snow, 0.8f, 0.5f, 0.5f);
        job.antiAliasSnow(snow, 0.4f, 0.2f, 0.3f);
        // Neighbours of the diagonal get 0.5 and the next ring 0.3, matching the last argument of
        // each pass, while row 0 and column 0 stay 0. The mirrored diagonal gives the mirrored
        // result.
        Assert.Equal(Snow(softened), snow);
    }
}
