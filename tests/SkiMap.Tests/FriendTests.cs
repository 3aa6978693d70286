/*
 * Drives the loaded map through its friend and own-location features and checks the plates and
 * buttons it builds. Helpers build the host's JSON for friends and locations, swap it into
 * FakeDataSource or StaticDataHolder for one load or a run of seconds, and put the sample back in
 * a finally block so later tests start from the same data. Pushed updates go through
 * AppCommunication and take effect after one Engine.RunFrame. Values left in StaticDataHolder are
 * only picked up by polling, so those tests run the map for seconds. Plates are found by their
 * name text and compared with OnScreen positions of the same coordinates.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FriendTests
{
    /// <summary>
    /// The first pair is the spot of the sample friend shown with the silhouette; the second is
    /// where the own plate sits after a plain load.
    /// </summary>
    const float ClaraLat = 46.49131f, ClaraLon = 0.02311f, MyLat = 46.50986f, MyLon = -0.00807f;

    /// <summary>
    /// Read through CreateTerrain.Instance on every use rather than cached, so it follows whichever
    /// map is currently loaded.
    /// </summary>
    static FriendAndMeUpdater Updater
    {
        get { return CreateTerrain.Instance.friendAndMeUpdater; }
    }

    /// <summary>
    /// Takes the first AppCommunication in the scene; the tests run a frame after each call on it
    /// before checking the result.
    /// </summary>
    static AppCommunication Comms
    {
        get { return Map.All<AppCommunication>()[0]; }
    }

    /// <summary>
    /// The round-trip format with the invariant culture keeps a '.' decimal point and enough digits
    /// that the float parsed from the JSON equals the constant. Plates can then be compared with
    /// OnScreen of the very same float.
    /// </summary>
    static string Num(float value)
    {
        return value.ToString("R", CultureInfo.InvariantCulture);
    }

    static string Friend(string name, float lat, float lon, int secondsAgo)
    {
        // lastSeen is a quoted string of Unix milliseconds, computed in long: 3600 s gives now − 3
        // 600 000 ms, and a negative age puts the sighting in the future.
        long seen = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - secondsAgo * 1000L;
        return "{\"name\":\"" + name + "\",\"lat\":" + Num(lat) + ",\"lon\":" + Num(lon) + ",\"accuracy\":10,\"lastSeen\":\"" + seen + "\"}";
    }

    static string Friends(params string[] friends)
    {
        return "{\"locations\":[" + string.Join(",", friends) + "]}";
    }

    static string Location(float lat, float lon)
    {
        // timeMillis stays 0; only lat and lon vary between calls.
        return "{\"lat\":" + Num(lat) + ",\"lon\":" + Num(lon) + ",\"accuracy\":12,\"timeMillis\":0}";
    }

    // Loads with the host holding these friends (the sample's are seen from the start of the run).
    static void LoadWith(params string[] friends)
    {
        string sample = FakeDataSource.FRIENDS_LOCATIONS;
        FakeDataSource.FRIENDS_LOCATIONS = Friends(friends);
        try
        {
            Map.Load();
        }
        finally
        {
            FakeDataSource.FRIENDS_LOCATIONS = sample;
        }
    }

    static FriendPlate Plate(string name)
    {
        // Gives null when no plate has the name and throws if two do, so every lookup also checks
        // that names are unique.
        return Map.All<FriendPlate>().SingleOrDefault(p => p.friendName.text == name);
    }

    static string[] PlateNames()
    {
        // Sorted, so assertions compare the set of shown friends whatever order the plates were
        // created in.
        return Map.All<FriendPlate>().Select(p => p.friendName.text).OrderBy(n => n).ToArray();
    }

    static Transform MyPlate()
    {
        // Matched by the instantiated clone's name; null means the map currently holds no own
        // plate.
        return Map.All<GameObject>().SingleOrDefault(o => o.name == "myLocationPlate(Clone)")?.transform;
    }

    static Vector3 OnScreen(float lat, float lon)
    {
        return Camera.main.WorldToScreenPoint(CreateTerrain.Instance.GetWorldPosFromLatLon(lat, lon, 0.4f));
    }

    static void At(Vector3 expected, Transform plate)
    {
        // The tolerance of 0.5 in screen units means the plate must sit on the projected point,
        // not merely near it.
        Assert.InRange(Vector3.Distance(expected, plate.position), 0, 0.5f);
    }

    static Texture Picture(Component item)
    {
        // The true argument includes inactive children, so a picture on a hidden part is still
        // found.
        return item.GetComponentInChildren<RawImage>(true).texture;
    }

    [Fact]
    public void OwnLocationPlateFollowsTheHost()
    {
        Map.Load();

        Transform plate = MyPlate();
        Assert.Equal("Plates", plate.parent.name);
        At(OnScreen(MyLat, MyLon), plate);
        // The second-last Image, inactive ones included, is the ring whose colour the zoom test
        // also checks.
        Image[] images = plate.GetComponentsInChildren<Image>(true);
        Assert.Equal(new Color32(0, 113, 8, 255), (Color32)images[images.Length - 2].color);

        Comms.UpdateMyLocation(Location(46.52f, 0.01f));
        Engine.RunFrame();
        At(OnScreen(46.52f, 0.01f), MyPlate());
        // At latitude 46.56, where the stale-and-outside test drops a friend, the own plate is
        // removed rather than moved.
        Comms.UpdateMyLocation(Location(46.56f, 0.01f));
        Engine.RunFrame();
        Assert.Null(MyPlate());

        // Set in the holder rather than pushed: the map polls it, and 2.5 s of running lets one
        // poll land.
        StaticDataHolder.locationJson = Location(46.5f, -0.03f);
        try
        {
            Map.Run(2.5f);
        }
        finally
        {
            StaticDataHolder.locationJson = FakeDataSource.LOCATION;
        }
        At(OnScreen(46.5f, -0.03f), MyPlate());
        Assert.Empty(Map.Errors);
    }

    [Fact]
    public void FriendPlatesShowFreshFriendsInTheArea()
    {
        // Of the five, the one seen 3600 s ago and the one at latitude 46.58 get no plate, while
        // 120 s old still counts as fresh.
        LoadWith(Friend("Anna", 46.50537f, 0.00178f, 0), Friend("Ben", 46.50537f, 0.00208f, 0), Friend("Clara", ClaraLat, ClaraLon, 120),
            Friend("Dora", 46.47568f, 0.01217f, 3600), Friend("Emil", 46.58f, 0.02f, 0));

        Assert.Equal(new[] { "Anna", "Ben", "Clara" }, PlateNames());
        FriendPlate anna = Plate("Anna"), ben = Plate("Ben"), clara = Plate("Clara");
        Assert.Equal(2, Assert.IsType<Texture2D>(anna.friendImage.texture).width);
        Assert.Same(Updater.silhouette, clara.friendImage.texture);
        Assert.Equal("just now", anna.friendLastSeen.text);
        Assert.Equal("2 min ago", clara.friendLastSeen.text);
        // The two close friends stack: the second plate is offset by Screen.dpi/6.3 along x and by
        // the same amount along y.
        Vector3 gap = ben.transform.position - anna.transform.position;
        Assert.Equal(Screen.dpi / 6.3f, Mathf.Abs(gap.x), 2);
        Assert.Equal(gap.x, gap.y, 2);

        // Tapping one plate of the stack opens the drawers of both stacked plates, while the
        // separate plate stays shut.
        Map.Tap(anna.gameObject);
        Map.Run(0.3f);
        Assert.Equal(1, anna.drawerImage.fillAmount);
        Assert.Equal(1, ben.drawerImage.fillAmount);
        Assert.Equal(0, clara.drawerImage.fillAmount);

        // Overwriting the text shows that a timer rewrites the words within 31 s from the stored
        // lastSeen, not from the old text.
        clara.friendLastSeen.text = "x";
        Map.Run(31);
        Assert.Equal("2 min ago", clara.friendLastSeen.text);

        // A push listing only one friend removes the other plates; the kept plate object is
        // reused, so the same reference shows the new age.
        Comms.UpdateFriendsLocations(Friends(Friend("Clara", ClaraLat, ClaraLon, 0)));
        Engine.RunFrame();
        Assert.Equal(new[] { "Clara" }, PlateNames());
        Assert.Equal("just now", clara.friendLastSeen.text);
        // The polled data renames the friend and puts it at the third friend's spot; after 3.5 s
        // the plate set and position follow it.
        StaticDataHolder.friendsLocationJson = Friends(Friend("Ben", ClaraLat, ClaraLon, 0));
        try
        {
            Map.Run(3.5f);
        }
        finally
        {
            StaticDataHolder.friendsLocationJson = FakeDataSource.FRIENDS_LOCATIONS;
        }
        Assert.Equal(new[] { "Ben" }, PlateNames());
        At(OnScreen(ClaraLat, ClaraLon), Plate("Ben").transform);
        Assert.Empty(Map.Errors);
    }

    [Fact]
    public void FriendButtonsSlideAndZoom()
    {
        Map.Load();

        FriendButton[] buttons = Map.All<FriendButton>();
        Assert.Equal(4, buttons.Length);
        // The own button is recognised by green channel 113 on its third Image, and the friend
        // without a picture by the silhouette.
        FriendButton mine = buttons.Single(b => ((Color32)b.GetComponentsInChildren<Image>()[2].color).g == 113);
        FriendButton clara = buttons.Single(b => Picture(b) == Updater.silhouette);
        Map.Tap(Updater.friendMenu);
        Map.Run(0.5f);
        // Open, the buttons sit at x = 100 + i·step for i = 1..4, with step = 120·8/7 ≈ 137.14, so
        // about 237.14, 374.29, 511.43 and 648.57. The own button takes the first slot.
        float step = 120 * 8 / 7f;
        Assert.Equal(Enumerable.Range(1, 4).Select(i => 100 + i * step), buttons.Select(b => b.transform.position.x).OrderBy(x => x), new Near());
        Assert.Equal(100 + step, mine.transform.position.x, 2);
        Assert.All(buttons, b => Assert.Equal(1700, b.transform.position.y, 2));
        Map.Tap(Updater.friendMenu);
        Map.Run(0.5f);
        Assert.All(buttons, b => Assert.Equal(new Vector3(100, 1700, 0), b.transform.position));

        // Tapping a friend's button flies the camera until that friend projects within 20 px of
        // (540, 960); 1.6 s covers the flight.
        Map.Tap(clara.gameObject);
        Map.Run(1.6f);
        Assert.InRange(Vector2.Distance(OnScreen(ClaraLat, ClaraLon), new Vector2(540, 960)), 0, 20);
        Map.Tap(mine.gameObject);
        Map.Run(1.6f);
        Assert.InRange(Vector2.Distance(OnScreen(MyLat, MyLon), new Vector2(540, 960)), 0, 20);
        // Shown by the zoom, my plate fades in and keeps its ring's colour.
        Image[] images = MyPlate().GetComponentsInChildren<Image>();
        Assert.Equal(new Color32(0, 113, 8, 255), (Color32)images[images.Length - 2].color);
        Assert.Empty(Map.Errors);
    }

    /// <summary>
    /// Floats are equal within 0.01. A constant hash is the only one consistent with equality by
    /// tolerance, since near values must never hash apart.
    /// </summary>
    class Near : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float a, float b)
        {
            return Mathf.Abs(a - b) < 0.01f;
        }

        public int GetHashCode(float value)
        {
            return 0;
        }
    }

    [Fact]
    public void OwnButtonComesBackWithMe()
    {
        // No friends are loaded, so the one button left after coming back can only be the host's
        // own, rebuilt once and not duplicated.
        LoadWith();
        Comms.UpdateMyLocation(Location(46.56f, 0.01f));
        Engine.RunFrame();
        Assert.False(Updater.friendMenu.activeSelf);

        Comms.UpdateMyLocation(Location(MyLat, MyLon));
        Engine.RunFrame();
        Assert.True(Updater.friendMenu.activeSelf);
        Assert.Single(Map.All<FriendButton>());
        Assert.Empty(Map.Errors);
    }

    [Fact]
    public void HostPicturesBecomeTextures()
    {
        Map.Load();

        // The sample pictures are 2 pixels wide; three buttons carry one and the fourth the
        // silhouette.
        Assert.Equal(2, Plate("Anna").friendImage.texture.width);
        Assert.NotSame(Updater.silhouette, Plate("Anna").friendImage.texture);
        Assert.Equal(3, Map.All<FriendButton>().Count(b => Picture(b) != Updater.silhouette && Picture(b).width == 2));
        Assert.Equal(2, Picture(MyPlate()).width);

        string threeByThree = "iVBORw0KGgoAAAANSUhEUgAAAAMAAAADCAIAAADZSiLoAAAAEElEQVR4nGP4z8AAQQxYWACPjgj4kWPEuQAAAABJRU5ErkJggg==";
        string pictures = StaticDataHolder.picturesJson;
        try
        {
            // The new list names only the host and one friend. After 4 s of polling, a friend left
            // out falls back to the silhouette instead of keeping its old texture.
            StaticDataHolder.picturesJson = "{\"myPicture\":\"" + threeByThree + "\",\"pictures\":[{\"name\":\"Anna\",\"picture\":\"" + threeByThree + "\"}]}";
            Map.Run(4);
            Assert.Equal(3, Plate("Anna").friendImage.texture.width);
            Assert.Same(Updater.silhouette, Plate("Ben").friendImage.texture);
            Assert.Equal(3, Picture(MyPlate()).width);
            Assert.Equal(2, Map.All<FriendButton>().Count(b => Picture(b).width == 3));
        }
        finally
        {
            StaticDataHolder.picturesJson = pictures;
        }
    }

    [Fact]
    public void StaleAndOutsideFriendsAreDropped()
    {
        Map.Load();

        // Ages of 905 s and 840 s bracket the cut-off, so the older friend is dropped and the
        // 14-minute one kept. Latitude 46.56 and longitude -0.071 are dropped even at age 0.
        Comms.UpdateFriendsLocations(Friends(Friend("Old", ClaraLat, ClaraLon, 15 * 60 + 5), Friend("Kept", ClaraLat, ClaraLon, 14 * 60),
            Friend("North", 46.56f, ClaraLon, 0), Friend("West", ClaraLat, -0.071f, 0)));
        Engine.RunFrame();
        Assert.Equal(new[] { "Kept" }, PlateNames());
        Assert.Equal("14 min ago", Plate("Kept").friendLastSeen.text);
        // Two buttons: the kept friend and the host.
        Assert.Equal(2, Map.All<FriendButton>().Length);
    }

    [Fact]
    public void LastSeenWordsFollowTheAge()
    {
        int[] ages = { -60, 5, 59, 61, 54 * 60 + 59, 55 * 60, 89 * 60, 150 * 60 };
        // Every friend arrives with age 0, since the older ones (up to 9000 s) would be dropped as
        // stale on arrival; the real ages are written afterwards.
        LoadWith(ages.Select((age, i) => Friend("F" + i, ClaraLat, ClaraLon, 0)).ToArray());

        // The friends age while the map keeps them (the host sends nothing new), until the words are renewed.
        var held = (FriendLocationsRo)typeof(FriendAndMeUpdater).GetField("lastFriendLocationsRo",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Updater);
        long now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        for (int i = 0; i < ages.Length; i++)
        {
            held.locations[i].lastSeen = (now - ages[i] * 1000L).ToString();
        }
        Map.Run(29);
        // A future time (-60 s) and ages up to 59 s read "just now", and 61 s is 1 min. 3299 s is
        // 54 min, but 3300 s already switches to hours. 5340 s shows 1 h and 9000 s shows 2 h.
        Assert.Equal(new[] { "just now", "just now", "just now", "1 min ago", "54 min ago", "1 h ago", "1 h ago", "2 h ago" },
            ages.Select((age, i) => Plate("F" + i).friendLastSeen.text));
    }

    [Fact]
    public void CloseFriendsStackAndFarOnesStandAlone()
    {
        float lonB = ClaraLon + 0.0003f, lonC = ClaraLon + 0.0006f, lonFar = 0.005f;
        // B and C are 0.0003 and 0.0006 degrees east of A, close enough to stack; longitude 0.005
        // stands alone.
        LoadWith(Friend("A", ClaraLat, ClaraLon, 30), Friend("Far", ClaraLat, lonFar, 0), Friend("C", ClaraLat, lonC, 10), Friend("B", ClaraLat, lonB, 20));

        // The stack is anchored at the mean of its members' coordinates.
        Vector3 centre = OnScreen((ClaraLat + ClaraLat + ClaraLat) / 3, (ClaraLon + lonC + lonB) / 3);
        float step = Screen.dpi / 6.3f;
        // C is listed before B, yet B takes the first step and C the second, so the stack order is
        // not the input order.
        At(centre, Plate("A").transform);
        At(centre + new Vector3(step, step, 0), Plate("B").transform);
        At(centre + new Vector3(2 * step, 2 * step, 0), Plate("C").transform);
        At(OnScreen(ClaraLat, lonFar), Plate("Far").transform);

        // The same friends pushed again, with the camera still: the stack is back within a regrouping.
        Comms.UpdateFriendsLocations(Friends(Friend("A", ClaraLat, ClaraLon, 31), Friend("Far", ClaraLat, lonFar, 1), Friend("C", ClaraLat, lonC, 11), Friend("B", ClaraLat, lonB, 21)));
        // Ages move on by one second and the camera stays still; after 1 s the same stacked layout
        // is rebuilt.
        Map.Run(1);
        At(centre + new Vector3(step, step, 0), Plate("B").transform);
    }

    [Fact]
    public void PlatesAreCheckedAgainWhereTheyAreOnceTheCameraMoves()
    {
        // Both behind the camera at the start.
        LoadWith(Friend("Kai", 46.5f, -0.06f, 0));
        VisibilityChecker kai = Plate("Kai").GetComponent<VisibilityChecker>(), me = MyPlate().GetComponent<VisibilityChecker>();
        Assert.False(kai.isVisible || me.isVisible);
        foreach ((float lat, float lon, VisibilityChecker plate) in new[] { (46.5f, -0.06f, kai), (MyLat, MyLon, me) })
        {
            Vector3 at = CreateTerrain.Instance.GetWorldPosFromLatLon(lat, lon, 0);
            // The camera is placed 60 up and 60 back from each plate's ground position, looking at
            // it, and 1 s lets the check run.
            Map.Camera.position = at + new Vector3(0, 60, 60);
            Map.Camera.rotation = Quaternion.LookRotation(-new Vector3(0, 60, 60));
            Map.Run(1);
            Assert.True(plate.isVisible);
        }

        // Kai moves in front of the camera.
        Comms.UpdateFriendsLocations(Friends(Friend("Kai", MyLat, MyLon - 0.002f, 0)));
        // The one-unit nudge counts as a camera move, which makes the map check the moved plate
        // again at its new place.
        Map.Camera.position += Vector3.up;
        Map.Run(1);
        Assert.True(kai.isVisible);
    }
}
