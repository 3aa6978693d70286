/*
 * Checks how the map deals with its host. An area id or hash change hides and reloads the map, and
 * a new slope-and-lift version rebuilds those objects. Losing focus freezes time and polling.
 * Commands, the back key, localized words, debug keys and crash reports pass through
 * StaticDataHolder or the platform's AppCommunicationService. Each test sets holder values, runs
 * the map for some seconds so the polls pick them up, and restores the sample in finally. Gzip64
 * builds the compressed base64 payloads the decoders expect, and Capture records log lines while a
 * test is subscribed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HostTests
{
    /// <summary>
    /// A well-formed command whose name the map does not act on, used to show that commands are
    /// consumed without effect.
    /// </summary>
    const string Unknown = "{\"command\":\"dance\",\"data1\":\"lift-1\",\"data2\":\"\",\"data3\":\"\"}";

    internal static string Gzip64(string text)
    {
        using (MemoryStream result = new MemoryStream())
        {
            // The GZipStream is disposed before ToArray so its footer is written; reading the
            // buffer any earlier would give a truncated gzip stream.
            using (GZipStream zip = new GZipStream(result, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                zip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(result.ToArray());
        }
    }

    /// <summary>
    /// Static and shared across tests, so each user clears it first and unsubscribes Capture in
    /// finally.
    /// </summary>
    static readonly List<string> Logged = new List<string>();

    static void Capture(string text, string stack, LogType type)
    {
        Logged.Add(text);
    }

    [Theory]
    [InlineData("glimmertal-2", "glimmertal-1-v1")]
    [InlineData("glimmertal-1", "glimmertal-1-v2")]
    public void NewAreaFromTheHostHidesAndReloadsTheMap(string id, string hash)
    {
        Map.Load();
        CreateTerrain first = CreateTerrain.Instance;
        Terrain terrain = Map.All<Terrain>().Single();
        StaticDataHolder.areaId = id;
        StaticDataHolder.areaJsonHash = hash;
        try
        {
            // Up to 60 frames for the map to notice the change and show the loading text, with the
            // terrain disabled meanwhile.
            for (int frame = 0; frame < 60 && !first.loadingText.activeSelf; frame++)
            {
                Engine.RunFrame();
            }
            Assert.True(first.loadingText.activeSelf);
            Assert.False(terrain.enabled);
            // After 1 s the map has been rebuilt: a new CreateTerrain instance, the terrain
            // enabled and the loading text gone.
            Map.Run(1);
            Assert.NotSame(first, CreateTerrain.Instance);
            Assert.True(Map.All<Terrain>().Single().enabled);
            Assert.False(CreateTerrain.Instance.loadingText.activeSelf);

            // The reloaded map keeps polling the host's friends.
            StaticDataHolder.friendsLocationJson = FakeDataSource.FRIENDS_LOCATIONS.Replace("\"Anna\"", "\"Ida\"");
            Map.Run(3.5f);
        }
        finally
        {
            StaticDataHolder.areaId = FakeDataSource.AREA_ID;
            StaticDataHolder.areaJsonHash = FakeDataSource.AREA_JSON_HASH;
            StaticDataHolder.friendsLocationJson = FakeDataSource.FRIENDS_LOCATIONS;
        }
        Assert.Contains(Map.All<FriendPlate>(), p => p.friendName.text == "Ida");
        Assert.Empty(Map.Errors);
    }

    [Fact]
    public void NewSlopeLiftVersionLoadsSlopesAndLiftsAgain()
    {
        Map.Load();
        Slope[] slopes = Slope.all;
        Lift[] lifts = Lift.all;
        // Two seconds at version 0 keep the same arrays, so the rebuild depends on the version and
        // not on time.
        Map.Run(2);
        Assert.Same(slopes, Slope.all);
        Assert.Same(lifts, Lift.all);

        StaticDataHolder.version = 1;
        // Only names change, so the line totals match while every VectorLine object is new.
        StaticDataHolder.areaJson = FakeDataSource.AREA_JSON.Replace("Sonnenweg", "Neuweg").Replace("Kessel Chair", "Neu Chair");
        try
        {
            Map.Run(2);
        }
        finally
        {
            StaticDataHolder.version = 0;
            StaticDataHolder.areaJson = FakeDataSource.AREA_JSON;
        }
        Assert.Contains(Slope.all, s => s.name == "Neuweg");
        Assert.Contains(Lift.all, l => l.name == "Neu Chair");
        Assert.NotSame(slopes, Slope.all);
        Assert.NotSame(lifts, Lift.all);
        Assert.Equal(slopes.Sum(s => s.lines.Length), Slope.all.Sum(s => s.lines.Length));
        Assert.DoesNotContain(Slope.all.SelectMany(s => s.lines), slopes.SelectMany(s => s.lines).Contains);
        Assert.All(Lift.all, l => Assert.DoesNotContain(l.line, lifts.Select(o => o.line)));
        Assert.Empty(Map.Errors);
    }

    [Fact]
    public void LosingFocusFreezesTimeAndPollingAndRegainingChecksTheArea()
    {
        Map.Load();
        // Unfocused, Time.timeScale is 0 and the pending command stays untouched for 2 s; on
        // refocus it is consumed within 1.5 s.
        Engine.SendFocus(false);
        Assert.Equal(0, Time.timeScale);
        StaticDataHolder.commandJson = Unknown;
        try
        {
            Map.Run(2);
            Assert.Equal(Unknown, StaticDataHolder.commandJson);
            Engine.SendFocus(true);
            Assert.Equal(1, Time.timeScale);
            Map.Run(1.5f);
            Assert.Equal("", StaticDataHolder.commandJson);

            Engine.SendFocus(false);
            StaticDataHolder.areaJsonHash = "glimmertal-1-v2";
            Assert.False(CreateTerrain.Instance.loadingText.activeSelf);
            // A hash changed while unfocused is checked on refocus itself: the loading text
            // appears without running a frame.
            Engine.SendFocus(true);
            Assert.True(CreateTerrain.Instance.loadingText.activeSelf);
            Assert.False(Map.All<Terrain>().Single().enabled);
        }
        finally
        {
            StaticDataHolder.commandJson = "";
            StaticDataHolder.areaJsonHash = FakeDataSource.AREA_JSON_HASH;
        }
    }

    [Fact]
    public void BackTellsTheHostAndTheBackButtonHidesOnIPhone()
    {
        Map.Load();
        int clicks = StaticDataHolder.backClicks;
        // Escape is passed to the host by incrementing backClicks.
        Input.PressKey(KeyCode.Escape);
        Engine.RunFrame();
        Assert.Equal(clicks + 1, StaticDataHolder.backClicks);
        Assert.True(CreateTerrain.Instance.canvas.Find("Back").gameObject.activeSelf);

        Application.platform = RuntimePlatform.IPhonePlayer;
        try
        {
            // Loaded again on iPhone, the canvas's Back child is hidden.
            Map.Load(0.2f);
            Assert.False(CreateTerrain.Instance.canvas.Find("Back").gameObject.activeSelf);
        }
        finally
        {
            Application.platform = RuntimePlatform.Android;
        }
    }

    [Fact]
    public void HostServiceFollowsThePlatform()
    {
        // The map's own service is chosen once; make sure it is the Android one before switching.
        Application.platform = RuntimePlatform.Android;
        RuntimeHelpers.RunClassConstructor(typeof(AppCommunication).TypeHandle);
        string areaId = StaticDataHolder.areaId;
        Logged.Clear();
        Application.logMessageReceived += Capture;
        try
        {
            foreach (RuntimePlatform editor in new[] { RuntimePlatform.WindowsEditor, RuntimePlatform.OSXEditor })
            {
                Application.platform = editor;
                // Each init call picks a service from Application.platform; both editor platforms
                // get the fake, which serves the sample area.
                AppCommunicationService fake = AppCommunication.init();
                Assert.IsType<FakeAppCommunicationServiceImpl>(fake);
                Assert.Equal(FakeDataSource.AREA_JSON, fake.GetAreaJson());
            }

            Application.platform = RuntimePlatform.Android;
            StaticDataHolder.areaId = "holder-area";
            Assert.Equal("holder-area", AppCommunication.init().GetAreaId());

            Application.platform = RuntimePlatform.IPhonePlayer;
            // On iPhone the service reads PlayerPrefs keys. GetAndClearCommandJson returns the
            // stored command once, then an empty string.
            PlayerPrefs.SetString("unitybridge_areaID", "prefs-area");
            PlayerPrefs.SetString("unitybridge_command", Unknown);
            AppCommunicationService ios = AppCommunication.init();
            Assert.Equal("prefs-area", ios.GetAreaId());
            Assert.Equal(Unknown, ios.GetAndClearCommandJson());
            Assert.Equal("", ios.GetAndClearCommandJson());

            Application.platform = RuntimePlatform.LinuxPlayer;
            // An unsupported platform throws, and the message is logged exactly once.
            Exception e = Assert.Throws<Exception>(() => AppCommunication.init());
            Assert.Equal("App communication service was not initialized.", e.Message);
            Assert.Equal(1, Logged.Count(l => l == "App communication service was not initialized."));

            Application.platform = RuntimePlatform.WebGLPlayer;
            // WebGL serves FakeDataSourceWebGL's values, with the same read-once command.
            FakeDataSourceWebGL.MAP_COMMAND = Unknown;
            AppCommunicationService web = AppCommunication.init();
            Assert.Equal(FakeDataSourceWebGL.AREA_ID, web.GetAreaId());
            Assert.Equal(FakeDataSourceWebGL.LOCALIZED_STRINGS_JSON, web.GetLocalizedStringsJson());
            Assert.Equal(Unknown, web.GetAndClearCommandJson());
            Assert.Equal("", web.GetAndClearCommandJson());
        }
        finally
        {
            Application.logMessageReceived -= Capture;
            Application.platform = RuntimePlatform.Android;
            StaticDataHolder.areaId = areaId;
            FakeDataSourceWebGL.MAP_COMMAND = "";
            PlayerPrefs.DeleteAll();
        }
    }

    [Fact]
    public void TheMapShowsTheHostsWords()
    {
        string words = FakeDataSource.LOCALIZED_STRINGS_JSON;
        // Replacement words. The regex shows the last-seen text is built as the number of minutes,
        // the minute word, a space and the ago word.
        FakeDataSource.LOCALIZED_STRINGS_JSON = "{\"loading\":\"Laden\",\"justNow\":\"gerade\",\"ago\":\"her\",\"minute\":\" Min.\",\"hour\":\" Std.\",\"second\":\" Sek.\"}";
        try
        {
            Map.Load(1);
        }
        finally
        {
            FakeDataSource.LOCALIZED_STRINGS_JSON = words;
        }
        Assert.Equal("Laden", CreateTerrain.Instance.loadingText.GetComponent<Text>().text);
        FriendPlate clara = Map.All<FriendPlate>().Single(p => p.friendName.text == "Clara");
        Assert.Matches(@"^\d+ Min\. her$", clara.friendLastSeen.text);
    }

    [Fact]
    public void DebugToolsInjectCommandsLogLinesFlyAndTest()
    {
        FakeDataSource.MAP_COMMAND = "";
        Map.Load(debug: true);
        int lines = Slope.all.Sum(s => s.lines.Length) + Lift.all.Length + Map.All<GameObject>().Single(o => o.name == "Streets").transform.childCount;
        Logged.Clear();
        Application.logMessageReceived += Capture;
        Input.PressKey(KeyCode.I);
        Engine.RunFrame();
        Application.logMessageReceived -= Capture;
        Assert.Contains("lines: " + lines, Logged);

        Vector3 poi = POIRo.all.Single(p => p.id == "poi-1").marker.location;
        float before = Vector3.Distance(Map.Camera.position, poi);
        // Alpha1 flies the camera towards poi-1. After 2 s it is closer and faces the POI, with
        // the dot product of forward and direction within 0.99..1.01.
        Input.PressKey(KeyCode.Alpha1);
        Map.Run(2);
        Assert.True(Vector3.Distance(Map.Camera.position, poi) < before);
        Assert.InRange(Vector3.Dot(Map.Camera.forward, (poi - Map.Camera.position).normalized), 0.99f, 1.01f);

        // T must run through a frame without logging an error.
        Input.PressKey(KeyCode.T);
        Engine.RunFrame();
        Assert.Empty(Map.Errors);

        try
        {
            // The injector started with the scene, about four seconds ago.
            Assert.Equal("", FakeDataSource.MAP_COMMAND);
            Map.Run(1);
            Assert.Contains("\"command\":\"pause\"", FakeDataSource.MAP_COMMAND);
            Map.Run(5);
            Assert.Contains("\"command\":\"resume\"", FakeDataSource.MAP_COMMAND);
        }
        finally
        {
            FakeDataSource.MAP_COMMAND = "";
        }
    }

    [Fact]
    public void UnknownEmptyAndNullCommandsDoNothing()
    {
        Map.Load();
        Transform camera = Map.Camera;
        Vector3 position = camera.position;
        // An unknown command, an empty JSON object, an empty string and null are each cleared to
        // "" within 1.2 s, and the camera stays active and still.
        foreach (string command in new[] { Unknown, "{}", "", null })
        {
            StaticDataHolder.commandJson = command;
            Map.Run(1.2f);
            Assert.Equal("", StaticDataHolder.commandJson);
            Assert.True(camera.gameObject.activeSelf);
            Assert.Equal(position, camera.position);
        }
        Assert.Empty(Map.Errors);
    }

    [Fact]
    public void AnExceptionInTheMapIsReportedToTheHostOnce()
    {
        Map.Load();
        // A scene loaded again does not join the report a second time.
        Map.Load();
        StaticDataHolder.crashes.Clear();
        // "pause" is not JSON, and handling it raises an exception. The report holds the same
        // message as Map.Errors and a stack naming CreateTerrain, exactly once.
        StaticDataHolder.commandJson = "pause";
        Map.Run(0.5f);
        string[] crash = Assert.Single(StaticDataHolder.crashes);
        Assert.Equal(Map.Errors.Single(), crash[0]);
        Assert.Contains("CreateTerrain", crash[1]);
    }

    [Fact]
    public void ElevationDecodingTrimsAndRejectsNonBase64()
    {
        GameObject holder = new GameObject("Elevation");
        // Made inactive before AddComponent, so the component's Awake and Start do not run; only
        // decompress is exercised.
        holder.SetActive(false);
        CreateTerrain terrain = holder.AddComponent<CreateTerrain>();
        Logged.Clear();
        Application.logMessageReceived += Capture;
        try
        {
            // "abc" has a length that is not a multiple of four, and "ab!d" holds a character
            // outside base64; each logs the message and returns null.
            Assert.Null(terrain.decompress("abc"));
            Assert.Null(terrain.decompress("ab!d"));
        }
        finally
        {
            Application.logMessageReceived -= Capture;
        }
        Assert.Equal(2, Logged.Count(l => l == "no base64 string provided for ElevationData"));
        // Surrounding newlines and spaces are trimmed before decoding, and the JSON gives a 2×1
        // grid of metres.
        ElevationDataRo data = terrain.decompress("\n " + Gzip64("{\"width\":2,\"height\":1,\"metres\":[1500,21050]}") + " \n");
        Assert.Equal(2, data.width);
        Assert.Equal(1, data.height);
        Assert.Equal(new[] { 1500, 21050 }, data.metres);
    }

    [Fact]
    public void PointListDecodingGivesThePointsOrNone()
    {
        UpdateSlopesAndLiftsJob job = new UpdateSlopesAndLiftsJob();
        // A flat comma list of lat,lon pairs, so four numbers give two points.
        LatLonRo[] points = job.decompressPointList(Gzip64("46.5,-0.01,46.51,0.02"));
        Assert.Equal(new[] { 46.5f, 46.51f }, points.Select(p => p.lat));
        Assert.Equal(new[] { -0.01f, 0.02f }, points.Select(p => p.lon));
        string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("46.5,0.01"));
        // Every failure gives an empty array, not null: bad base64, base64 text that isn't gzip,
        // an odd count of values and a non-number.
        foreach (string bad in new[] { "not base64!", plain, Gzip64("46.5,0.01,46.6"), Gzip64("46.5,north") })
        {
            Assert.Empty(job.decompressPointList(bad));
        }
    }
}
