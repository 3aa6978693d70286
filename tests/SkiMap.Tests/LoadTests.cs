/*
 * Checks that loading the sample area builds the expected scene: terrain heights and splat layers,
 * camera start, slope splines, lifts, labels and menu buttons. The two other cases swap in altered
 * area JSON, load for one second of frames, and then put the stored JSON back. Plain undoes the
 * elevation encoding so expected heights can be computed independently.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoadTests
{
    /// <summary>
    /// Values above 100000 keep their last four digits (123456 gives 3456), and values above 20000
    /// lose 20000 (22000 gives 2000). The tests treat values between 20000 and 100000 as water.
    /// </summary>
    static int Plain(int metres)
    {
        return metres > 100000 ? metres % 10000 : metres > 20000 ? metres - 20000 : metres;
    }

    static GameObject Named(string name)
    {
        // Single throws unless exactly one loaded object has this name.
        return Map.All<GameObject>().Single(o => o.name == name);
    }

    [Fact]
    public void LoadsTheAreaFromTheHost()
    {
        Map.Load();

        Assert.Empty(Map.Errors);
        AreaRo area = JsonUtility.FromJson<AreaRo>(FakeDataSource.AREA_JSON);
        ElevationDataRo elevation = CreateTerrain.Instance.decompress(area.elevation);
        int[] metres = elevation.metres.Select(Plain).ToArray();
        float min = metres.Min(), max = metres.Max();
        // The index of the highest sample gives the row (index / 512) and the column (index % 512)
        // for GetHeight.
        int top = System.Array.IndexOf(metres, (int)max);
        Terrain terrain = Map.All<Terrain>().Single();
        Assert.True(terrain.enabled);
        // Heights are relative to the lowest sample and scaled by 1/15, so the peak sits at (max -
        // min) / 15.
        Assert.Equal((max - min) / 15, terrain.terrainData.GetHeight(top / 512, top % 512), 2);
        Vector3 start = CreateTerrain.Instance.GetWorldPosFromLatLon(area.cameraStartPosition.lat, area.cameraStartPosition.lon, 0);
        Assert.InRange(Vector2.Distance(new Vector2(start.x, start.z), new Vector2(Map.Camera.position.x, Map.Camera.position.z)), 0, 2);
        Assert.False(CreateTerrain.Instance.loadingText.activeSelf);
        Assert.False(CreateTerrain.Instance.canvas.Find("Splash").gameObject.activeSelf);

        Assert.Equal(7, Slope.all.Sum(s => s.lines.Length));
        Segment segment = Slope.all[1].segments[1];
        System.Collections.Generic.List<Vector3> spline = Slope.all[1].lines[1].points3;
        // The spline holds 2n + 1 points for a segment of n points, and its two ends coincide with
        // the segment's ends.
        Assert.Equal(segment.points.Count * 2 + 1, spline.Count);
        Assert.InRange(Vector3.Distance(segment.points[0], spline[0]), 0, 0.001f);
        Assert.InRange(Vector3.Distance(segment.points[segment.points.Count - 1], spline[spline.Count - 1]), 0, 0.001f);
        Assert.Equal(5, Lift.all.Count(l => l.line != null));
        Assert.Equal(2, Named("Streets").transform.childCount);
        Assert.Equal(4, Map.All<MeshFilter>().Count(m => m.mesh.triangles.Length > 0));
        Assert.Equal(3, Map.All<CityLabel>().Length);
        Assert.Equal(3, Map.All<MountainLabel>().Length);
        Assert.Equal(8, Map.All<POILabel>().Count(p => p.GetComponentInParent<POICluster>() == null));
        Assert.Equal(6, Map.All<PisteLabel>().Length);
        // The exact type match excludes subclasses of VisibilityChecker, and friend plates are
        // also left out.
        Assert.Equal(5, Map.All<VisibilityChecker>().Count(v => v.GetType() == typeof(VisibilityChecker) && v.GetComponent<FriendPlate>() == null && v.transform.parent.name == "Labels"));
        // The menu is expected to have one button per distinct slope rating plus one per distinct
        // POI type.
        Assert.Equal(area.slopes.Select(s => s.rating).Distinct().Count() + area.pois.Select(p => p.type).Distinct().Count(), Map.All<MenuButton>().Length);

        float[,,] ground = terrain.terrainData.GetAlphamaps(0, 0, 512, 512);
        int water = System.Array.FindIndex(elevation.metres, m => m > 20000 && m < 100000);
        // The alphamap is indexed the other way round from GetHeight, as [column, row, layer].
        // Layer 2 is fully set on water.
        Assert.Equal(1f, ground[water % 512, water / 512, 2]);
    }

    [Fact]
    public void BadElevationTextBuildsNoTerrain()
    {
        AreaRo area = JsonUtility.FromJson<AreaRo>(FakeDataSource.AREA_JSON);
        string good = FakeDataSource.AREA_JSON;
        SetSampleArea(good.Replace(area.elevation, "not base64!"));
        try
        {
            // Loading for one second runs 30 frames.
            Map.Load(1);
        }
        finally
        {
            // The restore runs in finally because the next Load reads the shared static, so a
            // failure here would otherwise corrupt later tests.
            SetSampleArea(good);
        }
        Assert.Empty(Map.All<Terrain>());
        Assert.Contains("no base64 string provided for ElevationData", Map.Errors);
        Assert.False(CreateTerrain.Instance.readyForAction());
    }

    [Fact]
    public void LoadsAWideElevationAnAreaWithoutSlopesAndATownWithoutOutline()
    {
        // 512 samples a row, 256 rows: the lower half is water 1000 m above the upper half.
        int[] metres = Enumerable.Range(0, 512 * 256).Select(i => i / 512 < 128 ? 1000 : 22000).ToArray();
        JObject json = JObject.Parse(FakeDataSource.AREA_JSON);
        json["elevation"] = HostTests.Gzip64("{\"width\":512,\"height\":256,\"metres\":[" + string.Join(",", metres) + "]}");
        // Without slopes and with an unreadable town outline, one mesh and one city label fewer
        // are expected, and loading still logs no errors.
        json["slopes"] = null;
        json["settlementAreas"][0]["polygon"]["outer"] = "not base64!";
        string good = FakeDataSource.AREA_JSON;
        SetSampleArea(json.ToString());
        try
        {
            Map.Load(1);
        }
        finally
        {
            SetSampleArea(good);
        }

        Assert.Empty(Map.Errors);
        TerrainData terrain = Map.All<Terrain>().Single().terrainData;
        Assert.Equal(0, terrain.GetHeight(100, 300), 2);
        Assert.Equal(1000 / 15f, terrain.GetHeight(200, 300), 2);
        float[,,] ground = terrain.GetAlphamaps(0, 0, 512, 512);
        Assert.Equal(0f, ground[300, 200, 2]);
        Assert.Equal(1f, ground[300, 400, 2]);
        Assert.Empty(Slope.all);
        Assert.Equal(3, Map.All<MeshFilter>().Count(m => m.mesh.triangles.Length > 0));
        Assert.Equal(2, Map.All<CityLabel>().Length);
    }

    static void SetSampleArea(string json)
    {
        FakeDataSource.AREA_JSON = json;
    }
}
