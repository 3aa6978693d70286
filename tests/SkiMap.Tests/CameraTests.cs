/*
 * Drives a loaded map through host commands, touch and mouse input and stepped frames, then checks
 * where the camera ends up and how slope lines, labels and flashes respond. The last tests check
 * standalone helpers: easing curves, terrain geometry, the triangulator, cable sag and segment
 * middles. Host commands pass through the static StaticDataHolder.commandJson. Take fills it, the
 * map empties it when it takes the command, and Take always leaves it empty for whatever runs
 * next. Gestures are reported directly on the controller's gesture objects, and most camera checks
 * read the result at once, without running a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TouchScript.Gestures;
using UnityEngine.EventSystems;
using Vectrosity;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Screen point used as the finger position for nearly every gesture below; GroundUnder(Centre)
    /// gives the ground pivot that rotate and pinch are checked against.
    /// </summary>
    static readonly Vector2 Centre = new Vector2(540, 960);

    /// <summary>
    /// Looked up again on every access, so after each Map.Load it returns the controller under the
    /// current camera.
    /// </summary>
    static MyCameraController Controller
    {
        get { return Map.Camera.GetComponentInChildren<MyCameraController>(); }
    }

    // Sends a host command and runs frames until the map has taken it.
    static void Take(string command, string data = "")
    {
        // The map takes a command by setting commandJson back to the empty string, and the loop
        // below watches for that; data2 and data3 are always sent empty.
        StaticDataHolder.commandJson = "{\"command\":\"" + command + "\",\"data1\":\"" + data + "\",\"data2\":\"\",\"data3\":\"\"}";
        // Runs at most 60 frames and stops after the first frame that leaves commandJson empty.
        for (int frame = 0; frame < 60 && StaticDataHolder.commandJson != ""; frame++)
        {
            Engine.RunFrame();
        }
        bool taken = StaticDataHolder.commandJson == "";
        // Cleared whether or not the command was taken, so a pending command cannot be picked up
        // by later frames or tests.
        StaticDataHolder.commandJson = "";
        Assert.True(taken, command + " was not taken");
    }

    // The camera is within the given distance of the target and looks at it (within 2 degrees).
    static void AssertSees(Vector3 target, float within)
    {
        Assert.InRange(Vector3.Distance(Map.Camera.position, target), 0, within);
        // A dot product of at least 0.9994 is cos 2°, about 0.99939. The upper bound of 1.0001
        // lets rounding push the dot of two unit vectors slightly above 1.
        Assert.InRange(Vector3.Dot(Map.Camera.forward, (target - Map.Camera.position).normalized), 0.9994f, 1.0001f);
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        // ToString prints two decimals, so a failure message can show two equal-looking vectors
        // that still differ by the tolerance.
        Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + " but was " + actual);
    }

    static float Ground(float x, float z)
    {
        // Casts straight down from y = 1000 over 2000 units and hits only the LayerWithHeight
        // layer, so it finds ground between y = 1000 and y = -1000; a point with no ground under
        // it fails the test.
        Assert.True(Physics.Raycast(new Ray(new Vector3(x, 1000, z), Vector3.down), out RaycastHit hit, 2000, LayerMask.GetMask("LayerWithHeight")));
        return hit.point.y;
    }

    static Vector3 GroundUnder(Vector2 screen)
    {
        Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(screen), out RaycastHit hit, 20000, LayerMask.GetMask("LayerWithHeight")));
        return hit.point;
    }

    static Vector3 OnPlane(Vector2 screen, float height)
    {
        Ray ray = Camera.main.ScreenPointToRay(screen);
        // Intersects the ray with the horizontal plane y = height: t = (height - origin.y) /
        // direction.y. For example, origin.y 300, direction.y -0.5 and height 100 give t = 400.
        return ray.GetPoint((height - ray.origin.y) / ray.direction.y);
    }

    [Fact]
    public void HostCommandsFlyTheCameraPauseAndResumeIt()
    {
        Map.Load();

        // A flight ends 100 units from a point 30 above the lowest ground within 50 units of the
        // target (a friend: 60 from 20 above), so within 177 (133) of it.
        POILabel poi = (POILabel)POIRo.all.Single(p => p.id == "poi-7").marker;
        Take("jumpToPoi", "poi-7");
        // After 0.1 s of flight the POI's flash overlay is already showing.
        Map.Run(0.1f);
        Assert.True(poi.imgFlashOverlay.gameObject.activeSelf);
        // 0.1 + 1.6 s adds up to the same 1.7 s that the other flights are given to finish.
        Map.Run(1.6f);
        AssertSees(poi.location, 177);

        // The friend's name goes as the command data; the expected target comes from the same fake
        // data.
        FriendLocationRo anna = JsonUtility.FromJson<FriendLocationsRo>(FakeDataSource.FRIENDS_LOCATIONS).locations[0];
        Take("jumpToFriend", anna.name);
        Map.Run(1.7f);
        AssertSees(CreateTerrain.Instance.GetWorldPosFromLatLon(anna.lat, anna.lon, 0), 133);

        Slope slope = Slope.all.Single(s => s.id == "slope-2");
        // Width is read before the command so the flash can be measured against it.
        float width = slope.lines[0].GetWidth(0);
        Take("jumpToSlope", "slope-2");
        Map.Run(0.2f);
        // 0.2 s into the flight the first segment's width has grown, so the slope flash starts
        // with the flight.
        Assert.True(slope.lines[0].GetWidth(0) > width);
        Map.Run(1.5f);
        AssertSees(slope.segments[1].middle, 177);

        Take("jumpToLift", "lift-1");
        Map.Run(1.7f);
        AssertSees(Lift.all.Single(l => l.id == "lift-1").middle, 177);

        Vector3 position = Map.Camera.position;
        Quaternion rotation = Map.Camera.rotation;
        Take("jumpToMoon", "poi-1");
        Map.Run(1.7f);
        // Assert.Equal on Vector3 uses IEquatable.Equals, which compares floats exactly, not the
        // approximate ==. The moon command is taken (Take asserts that), but the camera does not
        // move at all.
        Assert.Equal(position, Map.Camera.position);
        Assert.Equal(rotation, Map.Camera.rotation);

        Take("pause");
        // While paused there is no main camera.
        Assert.Null(Camera.main);
        Map.Run(0.5f);
        Take("resume");
        Assert.NotNull(Camera.main);
        // Resuming restores the camera at exactly its pre-pause position.
        Assert.Equal(position, Map.Camera.position);
        Assert.Empty(Map.Errors);
    }

    [Fact]
    public void AFlightFromNearTheSlopeBacksAwayAndASecondFlashRestoresTheLine()
    {
        Map.Load();
        Slope slope = Slope.all.Single(s => s.id == "slope-2");
        // Colour and width are read before any flash, so the end of the test can check they are
        // fully restored.
        Color32 colour = slope.lines[0].GetColor(0);
        float width = slope.lines[0].GetWidth(0);
        // The flight aims 30 above the lowest ground within 50 of the middle segment, and ends 100 from there.
        Vector3 aim = CreateTerrain.Instance.downHillPointFrom(slope.segments[1].middle, 50) + new Vector3(0, 30, 0);
        Take("jumpToSlope", "slope-2");
        Map.Run(1.7f);
        Assert.InRange(Vector3.Distance(aim, Map.Camera.position), 99.9f, 100.1f);

        // From halfway there, mid-flash, the camera backs away to 100 from the aim.
        Map.Camera.position = Vector3.Lerp(Map.Camera.position, aim, 0.5f);
        Take("jumpToSlope", "slope-2");
        Map.Run(1.7f);
        // The second flight ends at 100 again, which means it moved the camera away from the aim.
        Assert.InRange(Vector3.Distance(aim, Map.Camera.position), 99.9f, 100.1f);
        // Nine seconds with no further command lets every flash finish; the exact colour and width
        // then match the originals.
        Map.Run(9);
        Assert.Equal(colour, slope.lines[0].GetColor(0));
        Assert.Equal(width, slope.lines[0].GetWidth(0));
    }

    [Fact]
    public void TouchGesturesMoveTheCamera()
    {
        Map.Load();
        MyCameraController controller = Controller;
        Transform camera = Map.Camera;

        // One finger drags the ground point under it.
        Vector2 from = Centre, to = Centre + new Vector2(0, 100);
        float height = GroundUnder(from).y;
        // The point on the horizontal plane at the ground's height under the starting finger.
        Vector3 position, grabbed = OnPlane(from, height);
        controller.ManipulationGesture.ReportTransform(to, from, new Vector3(0, 100, 0), 0, 1);
        // After the drag, the same plane point lies under the finger's new position, within 0.01.
        Near(grabbed, OnPlane(to, height));

        // A double tap (within 0.3 s and 50 px) then a drag flies along the view; a slow or distant
        // second tap leaves the drag a pan, which keeps the height.
        Vector3 forward = camera.forward;
        position = camera.position;
        controller.pressGesture.ReportPress(Centre);
        Engine.RunFrame();
        // The second press comes one frame later and 30 px away, inside the double-tap limits of
        // 0.3 s and 50 px.
        controller.pressGesture.ReportPress(Centre + new Vector2(30, 0));
        controller.ManipulationGesture.ReportTransform(Centre, Centre + new Vector2(0, 60), new Vector3(0, -60, 0), 0, 1);
        // A 60 px drag moves the camera 12 units along its forward direction, which is 0.2 units a
        // pixel.
        Near(position + forward * 12, camera.position);
        // Releasing ends the fly-along-the-view mode before the loop below.
        controller.releaseGesture.ReportRelease();
        // The first pass taps 60 px away, beyond 50 px. The second taps in place but 0.4 s late,
        // beyond 0.3 s. The 0.4 s run at the top of each pass separates it from the previous taps.
        foreach (Vector2 second in new[] { Centre + new Vector2(60, 0), Centre })
        {
            Map.Run(0.4f);
            controller.pressGesture.ReportPress(Centre);
            if (second == Centre)
            {
                Map.Run(0.4f);
            }
            controller.pressGesture.ReportPress(second);
            height = camera.position.y;
            controller.ManipulationGesture.ReportTransform(Centre, Centre + new Vector2(0, 60), new Vector3(0, -60, 0), 0, 1);
            // Exact equality: a pan leaves the height bit-for-bit unchanged.
            Assert.Equal(height, camera.position.y);
            controller.releaseGesture.ReportRelease();
        }

        // Two fingers turn the yaw about the ground point between them.
        Vector3 pivot = GroundUnder(Centre), angles = camera.rotation.eulerAngles;
        // The fourth argument carries the turn: 30 here adds 30° of yaw, as the next assert shows.
        controller.TwoFingerRotateGesture.ReportTransform(Centre, Centre, Vector3.zero, 30, 1);
        Assert.Equal((angles.y + 30) % 360, camera.rotation.eulerAngles.y, 3);
        Assert.Equal(angles.x, camera.rotation.eulerAngles.x, 3);
        // Scaling by (1, 1, 0) drops the depth from WorldToScreenPoint, so only the pivot's screen
        // x and y are compared; the pivot must stay under Centre within 0.1 px.
        Near(new Vector3(Centre.x, Centre.y, 0), Vector3.Scale(Camera.main.WorldToScreenPoint(pivot), new Vector3(1, 1, 0)), 0.1f);

        // A pinch moves 90 units per unit of scale toward the ground point between the fingers.
        Vector3 centre = GroundUnder(Centre);
        position = camera.position;
        // A scale of 1.5 is 0.5 above 1, and 0.5 × 90 gives the 45 units expected below.
        controller.ZoomGesture.ReportTransform(Centre, Centre, Vector3.zero, 0, 1.5f);
        Near(position + (centre - position).normalized * 45, camera.position);

        // Tilt, 0.05 degrees a pixel, is clamped to 15..50 degrees.
        Assert.Equal(30, camera.rotation.eulerAngles.x, 3);
        foreach (float[] tilt in new[] { new[] { 100f, 35f }, new[] { 1000f, 50f }, new[] { -2000f, 15f } })
        {
            controller.TwoFingerPanGesture.ReportTransform(Centre, Centre, new Vector3(0, tilt[0], 0), 0, 1);
            Assert.Equal(tilt[1], camera.rotation.eulerAngles.x, 3);
        }

        // Up and down changes the height only.
        position = camera.position;
        controller.UpAndDownGesture.ReportTransform(Centre, Centre, new Vector3(0, -100, 0), 0, 1);
        // A −100 px drag raises the camera by 10 units, 0.1 units a pixel; a negative drag goes
        // up.
        Near(position + new Vector3(0, 10, 0), camera.position);

        // The mouse wheel changes the field of view, 3 degrees a notch, within 8..90.
        foreach (float[] wheel in new[] { new[] { 2f, 66f }, new[] { 100f, 90f }, new[] { -100f, 8f } })
        {
            Input.ScrollMouse(new Vector2(0, wheel[0]));
            Engine.RunFrame();
            Assert.Equal(wheel[1], Camera.main.fieldOfView);
        }
        Assert.Empty(Map.Errors);
    }

    [Fact]
    public void AMoveRefreshesLabelsAndLinesAndTheHostKeepsRefreshing()
    {
        Map.Load();
        MyCameraController controller = Controller;
        VectorLine line = Slope.all.Single(s => s.id == "slope-5").lines[0];
        Label label = POIRo.all[0].label;
        // One settling frame, so the baseline draw count and label position are taken with the
        // camera at rest.
        Engine.RunFrame();
        int draws = line.drawCount;
        Vector3 shown = label.gameObject.transform.position;
        Assert.False(controller.didMoveSinceLastFrame);

        controller.UpAndDownGesture.ReportTransform(Centre, Centre, new Vector3(0, -50, 0), 0, 1);
        Engine.RunFrame();
        Assert.True(controller.didMoveSinceLastFrame);
        // Moving the camera draws the line exactly once in that frame.
        Assert.Equal(draws + 1, line.drawCount);
        Assert.NotEqual(shown, label.gameObject.transform.position);
        // The label's transform now sits at the camera's screen projection of its world position.
        Near(Camera.main.WorldToScreenPoint(label.position), label.gameObject.transform.position);
        // The line checker was told of the move, so it queues the line for one more draw at rest.
        Engine.RunFrame();
        Assert.False(controller.didMoveSinceLastFrame);
        Assert.Equal(draws + 2, line.drawCount);
        Engine.RunFrame();
        // A further frame at rest adds no draw, so the extra draw happens only once.
        Assert.Equal(draws + 2, line.drawCount);

        // A host UI refresh of 0.5 s makes the controller report movement for that long even
        // though the camera is not touched.
        Map.All<AppCommunication>()[0].UpdateUI(0.5f);
        Map.Run(0.4f);
        Assert.True(controller.didMoveSinceLastFrame);
        // Twelve more draws during those 0.4 s, on top of the two counted before.
        Assert.Equal(draws + 14, line.drawCount);
        // Now 0.6 s have passed, more than the 0.5 s asked for, so the refresh has ended.
        Map.Run(0.2f);
        Assert.False(controller.didMoveSinceLastFrame);
    }

    [Fact]
    public void TappingAPOIClusterFliesThereButADragDoesNot()
    {
        Map.Load();
        Take("jumpToPoi", "poi-1");
        Map.Run(1.7f);
        // Single throws unless exactly one cluster holds exactly three labels.
        POICluster cluster = Map.All<POICluster>().Single(c => c.GetComponentsInChildren<POILabel>().Length == 3);
        ButtonPOICluster button = cluster.GetComponentInChildren<ButtonPOICluster>();
        // The implicit Vector3-to-Vector2 conversion drops z and keeps the cluster's screen x and
        // y.
        Vector2 at = cluster.transform.position;
        Vector3 target = cluster.location, position = Map.Camera.position;

        // Each pair is pixels moved and seconds held. A press moved by 1 px, or one held for 0.6
        // s, must not count as a tap, and the camera stays exactly where it was.
        foreach (float[] press in new[] { new[] { 1f, 0.1f }, new[] { 0f, 0.6f } })
        {
            button.OnPointerDown(new PointerEventData(null) { position = at, pressPosition = at });
            Map.Run(press[1]);
            button.OnPointerUp(new PointerEventData(null) { position = at + new Vector2(press[0], 0), pressPosition = at });
            Map.Run(1.7f);
            Assert.Equal(position, Map.Camera.position);
        }

        button.OnPointerDown(new PointerEventData(null) { position = at, pressPosition = at });
        Map.Run(0.1f);
        // Moved by 0.5 px and held for 0.1 s, this press counts as a tap and starts the flight.
        button.OnPointerUp(new PointerEventData(null) { position = at + new Vector2(0.5f, 0), pressPosition = at });
        Map.Run(1.7f);
        // Three POIs a few units apart: the flight ends 16 units from 4.8 above the lowest ground
        // within 8 units.
        AssertSees(target, 16 + 12.3f);
        Assert.Empty(Map.Errors);
    }

    [Fact]
    public void EasingCurvesRunFromZeroToOne()
    {
        // Order matters: Linear sits at index 0, then each family follows as In, Out, InOut, which
        // puts every InOut at an index divisible by 3.
        var curves = new Func<float, float>[]
        {
            Easing.Linear, Easing.Quadratic.In, Easing.Quadratic.Out, Easing.Quadratic.InOut, Easing.Cubic.In,
            Easing.Cubic.Out, Easing.Cubic.InOut, Easing.Quartic.In, Easing.Quartic.Out, Easing.Quartic.InOut,
            Easing.Quintic.In, Easing.Quintic.Out, Easing.Quintic.InOut, Easing.Sinusoidal.In, Easing.Sinusoidal.Out,
            Easing.Sinusoidal.InOut, Easing.Exponential.In, Easing.Exponential.Out, Easing.Exponential.InOut,
            Easing.Circular.In, Easing.Circular.Out, Easing.Circular.InOut, Easing.Elastic.In, Easing.Elastic.Out,
            Easing.Elastic.InOut, Easing.Back.In, Easing.Back.Out, Easing.Back.InOut, Easing.Bounce.In,
            Easing.Bounce.Out, Easing.Bounce.InOut,
        };
        for (int i = 0; i < curves.Length; i++)
        {
            Assert.True(Mathf.Abs(curves[i](0)) < 1e-3f, "curve " + i + " at 0");
            Assert.True(Mathf.Abs(curves[i](1) - 1) < 1e-3f, "curve " + i + " at 1");
            // Every third curve from the fourth is an InOut, symmetric about the middle.
            if (i % 3 == 0 && i > 0)
            {
                Assert.True(Mathf.Abs(curves[i](0.5f) - 0.5f) < 1e-5f, "curve " + i + " at 0.5");
            }
        }
        // The samples 0.01 to 0.99 leave out the end points, which are checked above.
        float[] k = Enumerable.Range(1, 99).Select(n => n / 100f).ToArray();
        // Back and Elastic overshoot: In dips below 0 and Out rises above 1 somewhere inside the
        // interval; Back.InOut does both.
        Assert.True(k.Min(Easing.Back.In) < 0 && k.Max(Easing.Back.Out) > 1);
        Assert.True(k.Min(Easing.Elastic.In) < 0 && k.Max(Easing.Elastic.Out) > 1);
        Assert.True(k.Min(Easing.Back.InOut) < 0 && k.Max(Easing.Back.InOut) > 1);
    }

    [Fact]
    public void MapGeometryHelpers()
    {
        Map.Load(0.2f);
        CreateTerrain map = CreateTerrain.Instance;
        AreaRo area = JsonUtility.FromJson<AreaRo>(FakeDataSource.AREA_JSON);
        BoundaryRo edge = area.boundary;

        // The map's east-west span is its longitude width at 111.1 km a degree.
        float span = Map.All<Terrain>().Single().terrainData.size.z;
        // The two points differ only in z by the terrain's full z size, so the map's z axis runs
        // east-west. For example, 0.1° of longitude gives 11.11 km.
        Assert.Equal((edge.rightLon - edge.leftLon) * 111.1, map.DistanceInKilometers(new Vector3(0, 5, 10), new Vector3(0, 5, 10 + span)), 3);

        // The camera starts on the start position; as grid fractions that is (1 - lat part, lon part).
        Vector2 start = map.GetLatLonFromMapVector(Map.Camera.position);
        Assert.Equal(1 - (area.cameraStartPosition.lat - edge.bottomLat) / (edge.topLat - edge.bottomLat), start.x, 4);
        Assert.Equal((area.cameraStartPosition.lon - edge.leftLon) / (edge.rightLon - edge.leftLon), start.y, 4);

        // The lowest of the point and its 8 neighbours 50 units away; off the far edges never.
        foreach (Vector3 point in new[] { new Vector3(500, 7, 64), new Vector3(256, 7, 500) })
        {
            // Only offsets past 513 in x or z are dropped. That leaves 6 candidates for each of
            // the two points, since x 550 and z 550 fall off the map.
            Vector3[] around = (from dx in new[] { -50, 0, 50 } from dz in new[] { -50, 0, 50 }
                                where point.x + dx <= 513 && point.z + dz <= 513
                                select point + new Vector3(dx, 0, dz)).ToArray();
            Vector3 low = map.downHillPointFrom(point, 50);
            // Contains compares with exact Equals, so the returned point must keep the input's y
            // of 7 exactly.
            Assert.Contains(low, around);
            Assert.All(around, p => Assert.True(Ground(low.x, low.z) <= Ground(p.x, p.z)));
        }

        float top = (float)edge.topLat, bottom = (float)edge.bottomLat, left = (float)edge.leftLon, right = (float)edge.rightLon;
        // The edges count as inside; 46.5 and 0 serve as a latitude and a longitude inside the
        // fake area.
        Assert.True(map.pointInArea(top, left) && map.pointInArea(bottom, right) && map.pointInArea(46.5f, 0));
        Assert.False(map.pointInArea(top + 0.001f, 0) || map.pointInArea(bottom - 0.001f, 0));
        Assert.False(map.pointInArea(46.5f, left - 0.001f) || map.pointInArea(46.5f, right + 0.001f));

        List<Vector3> points = UpdateSlopesAndLiftsJob.MakePointsBetween(Vector3.zero, new Vector3(10, 0, 20), 3);
        // Three points are placed between the ends, five in all, in equal steps of (2, 0, 4), and
        // compared exactly.
        Assert.Equal(Enumerable.Range(0, 5).Select(i => new Vector3(2 * i, 0, 4 * i)), points);
    }

    [Fact]
    public void CameraIsKeptAboveGroundBelowTheCapAndInsideTheMap()
    {
        Map.Load(0.2f);
        ScreenTransformGesture upAndDown = Controller.UpAndDownGesture;
        Transform camera = Map.Camera;

        camera.position = new Vector3(200, 60, 300);
        upAndDown.ReportTransform(Centre, Centre, new Vector3(0, 1000, 0), 0, 1);
        // An upward drag of 1000 px would lower the camera by 100 units, but the camera stops 5
        // above the ground.
        Assert.Equal(new Vector3(200, Ground(200, 300) + 5, 300), camera.position);
        upAndDown.ReportTransform(Centre, Centre, new Vector3(0, -5000, 0), 0, 1);
        // 5000 px would raise it by 500 units, but the height is capped at 300.
        Assert.Equal(new Vector3(200, 300, 300), camera.position);

        camera.position = new Vector3(-100, 150, 700);
        upAndDown.ReportTransform(Centre, Centre, Vector3.zero, 0, 1);
        // x and z are clamped into 50..463, with the height unchanged.
        Assert.Equal(new Vector3(50, 150, 463), camera.position);
        camera.position = new Vector3(600, 150, 10);
        upAndDown.ReportTransform(Centre, Centre, Vector3.zero, 0, 1);
        Assert.Equal(new Vector3(463, 150, 50), camera.position);
        // Past the edge and low: the ground is read where the camera is kept, not where it was pushed.
        camera.position = new Vector3(600, 0, 300);
        upAndDown.ReportTransform(Centre, Centre, Vector3.zero, 0, 1);
        Near(new Vector3(463, Ground(463, 300) + 5, 300), camera.position, 0.001f);
    }

    [Theory]
    [InlineData(13f, new[] { 0f, 0f, 3f, -1f, 5f, 1f, 3f, 3f, 0f, 2f })]
    [InlineData(5f, new[] { 0f, 0f, 3f, 0f, 3f, 1f, 1f, 1f, 1f, 3f, 0f, 3f })]
    [InlineData(10f, new[] { 2f, 1f, 0f, 4f, 0f, 0f, 4f, 0f, 4f, 4f })]
    public void TriangulatorCoversConvexAndConcaveOutlinesOfEitherWinding(float area, float[] xy)
    {
        Vector2[] outline = Enumerable.Range(0, xy.Length / 2).Select(i => new Vector2(xy[2 * i], xy[2 * i + 1])).ToArray();
        foreach (Vector2[] points in new[] { outline, outline.Reverse().ToArray() })
        {
            int[] triangles = new Triangulator(points).Triangulate();
            // An outline of n points must give n − 2 triangles, three indices each.
            Assert.Equal(3 * (points.Length - 2), triangles.Length);
            float sum = 0;
            for (int i = 0; i < triangles.Length; i += 3)
            {
                Vector2 a = points[triangles[i]], b = points[triangles[i + 1]], c = points[triangles[i + 2]];
                float twice = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
                // Twice the signed area is positive only for counter-clockwise triangles, so
                // output winding is fixed whichever way the input runs.
                Assert.True(twice > 0);
                sum += twice / 2;
            }
            Assert.Equal(area, sum, 4);
        }
    }

    [Fact]
    public void ZipCableSagsBelowItsChordButNotBelowTheGround()
    {
        Map.Load(0.2f);
        List<Vector3> points = Lift.all.Single(l => l.id == "lift-4").points;
        // 21 points mean 20 equal steps, so point i sits at t = i / 20 along the chord.
        Assert.Equal(21, points.Count);
        float deepest = 0;
        for (int i = 0; i < points.Count; i++)
        {
            float t = i / 20f;
            Vector3 chord = Vector3.Lerp(points[0], points[20], t);
            // The sag is 7·√min(t, 1 − t). For example, t = 0.25 gives 3.5 below the chord, and
            // the cable stays at least 0.2 above the ground.
            float sagged = chord.y - 7 * Mathf.Sqrt(Mathf.Min(t, 1 - t)), ground = Ground(points[i].x, points[i].z) + 0.2f;
            Near(new Vector3(chord.x, Mathf.Max(sagged, ground), chord.z), points[i], 0.02f);
            deepest = Mathf.Max(deepest, chord.y - points[i].y);
        }
        // The largest possible sag is at t = 0.5, 7·√0.5 ≈ 4.95; at least 1 unit must actually be
        // reached.
        Assert.InRange(deepest, 1, 7 * Mathf.Sqrt(0.5f));
    }

    [Fact]
    public void ALinesMiddleIsHalfwayAlongIt()
    {
        Map.Load(0.2f);
        foreach (Segment segment in Slope.all.SelectMany(s => s.segments))
        {
            List<Vector3> p = segment.points;
            float length = 0, along = -1;
            for (int i = 1; i < p.Count; i++)
            {
                float piece = Vector3.Distance(p[i - 1], p[i]);
                // The middle lies on this piece when the path through it is no longer than the
                // piece itself, within 1e-3; only the first such piece is used.
                if (along < 0 && Vector3.Distance(p[i - 1], segment.middle) + Vector3.Distance(segment.middle, p[i]) - piece < 1e-3f)
                {
                    along = length + Vector3.Distance(p[i - 1], segment.middle);
                    Assert.Equal(p[i - 1], segment.middleStart);
                    Assert.Equal(p[i], segment.middleEnd);
                }
                length += piece;
            }
            // If no piece contains the middle, along stays −1 and this assert fails.
            Assert.Equal(length / 2, along, 2);
        }
    }
}
