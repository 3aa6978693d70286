// Stand-in for the host app's Android side: the Java class (simple name StaticDataHolder) that
// AndroidAppCommunicationServiceImpl calls through AndroidJavaClass. Its fields hold what the app
// would have set; back, log and crash calls are recorded.
using System.Collections.Generic;

public static class StaticDataHolder {
    public static int version;
    public static string areaJson = "", areaJsonHash = "", localizedStringsJson = "", areaId = "",
        locationJson = "", friendsLocationJson = "", picturesJson = "", commandJson = "";
    public static int backClicks;
    public static readonly List<string> logs = new List<string>();
    public static readonly List<string[]> crashes = new List<string[]>();

    public static int getVersion() => version;
    public static string getAreaJson() => areaJson;
    public static string getAreaJsonHash() => areaJsonHash;
    public static string getLocalizedStringsJson() => localizedStringsJson;
    public static string getLatestAreaId() => areaId;
    public static string getLatestLocationJson() => locationJson;
    public static string getFriendsLocationJson() => friendsLocationJson;
    public static string getPicturesJson() => picturesJson;
    public static string getAndClearCommandJson() { string command = commandJson; commandJson = ""; return command; }
    public static string backClickedOnMap() { backClicks++; return null; }
    public static string doLog(string message) { logs.Add(message); return null; }
    public static string mapCrashed(string message, string stackTrace) { crashes.Add(new[] { message, stackTrace }); return null; }
}
