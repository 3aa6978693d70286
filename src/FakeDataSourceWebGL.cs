/// <summary>
/// The WebGL build's sample data: FakeDataSource's values, with a command of its own.
/// </summary>
public class FakeDataSourceWebGL
{
    public static string AREA_JSON = FakeDataSource.AREA_JSON;
    public static string AREA_JSON_HASH = FakeDataSource.AREA_JSON_HASH;
    public static string LOCALIZED_STRINGS_JSON = FakeDataSource.LOCALIZED_STRINGS_JSON;
    public static string AREA_ID = FakeDataSource.AREA_ID;
    public static string LOCATION = FakeDataSource.LOCATION;
    public static string USER_PICTURES_JSON = FakeDataSource.USER_PICTURES_JSON;
    public static string FRIENDS_LOCATIONS = FakeDataSource.FRIENDS_LOCATIONS;
    public static string MAP_COMMAND = string.Empty;
}
