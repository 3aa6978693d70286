/*
 * Answers every query with fixed values from FakeDataSource instead of a host app, and sends back
 * presses, logs and crash reports to the Unity console. AppCommunication picks this implementation
 * in the macOS and Windows editors.
 */
using UnityEngine;

public class FakeAppCommunicationServiceImpl : AppCommunicationService
{
    public int GetSlopeLiftVersion()
    {
        return 0;
    }

    public string GetAreaJson()
    {
        return FakeDataSource.AREA_JSON;
    }

    public string GetAreaJsonHash()
    {
        return FakeDataSource.AREA_JSON_HASH;
    }

    public string GetLocalizedStringsJson()
    {
        return FakeDataSource.LOCALIZED_STRINGS_JSON;
    }

    public string GetAreaId()
    {
        return FakeDataSource.AREA_ID;
    }

    public string GetMyLocationJson()
    {
        return FakeDataSource.LOCATION;
    }

    public string GetFriendPicturesJson()
    {
        return FakeDataSource.USER_PICTURES_JSON;
    }

    public string GetFriendsLocationJson()
    {
        return FakeDataSource.FRIENDS_LOCATIONS;
    }

    /// <summary>
    /// Read-then-clear on a shared static field: the first call returns the stored command, and
    /// later calls return string.Empty until MAP_COMMAND is set again.
    /// </summary>
    public string GetAndClearCommandJson()
    {
        string command = FakeDataSource.MAP_COMMAND;
        FakeDataSource.MAP_COMMAND = string.Empty;
        return command;
    }

    public void BackTouchedOnMap()
    {
        Debug.Log("Back touched, no action as running in Unity");
    }

    /// <summary>
    /// The only implementation that reports debug mode; the Android, iOS and WebGL versions all
    /// return false.
    /// </summary>
    public bool inDebug()
    {
        return true;
    }

    public void log(string message)
    {
        Debug.Log(message);
    }

    public void mapCrashed(string message, string stackTrace)
    {
        Debug.LogError("Map crashed! " + message);
        Debug.LogError(stackTrace);
    }
}
