/// <summary>
/// Contract for the host-app bridge: getters return data for the map, mostly as strings, and the
/// void methods report map events back.
/// </summary>
public interface AppCommunicationService
{
    int GetSlopeLiftVersion();
    string GetAreaJson();
    string GetAreaJsonHash();
    string GetLocalizedStringsJson();
    string GetAreaId();
    string GetMyLocationJson();
    string GetFriendPicturesJson();
    string GetFriendsLocationJson();
    string GetAndClearCommandJson();
    void BackTouchedOnMap();
    bool inDebug();
    void log(string message);
    void mapCrashed(string message, string stackTrace);
}
