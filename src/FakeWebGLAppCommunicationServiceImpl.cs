/*
 * Answers every query with fixed values from FakeDataSourceWebGL and sends back presses, logs and
 * crash reports to the Unity console. AppCommunication picks this implementation on WebGL players.
 */
using UnityEngine;

public class FakeWebGLAppCommunicationServiceImpl : AppCommunicationService
{
    public int GetSlopeLiftVersion()
    {
        return 0;
    }

    public string GetAreaJson()
    {
        return FakeDataSourceWebGL.AREA_JSON;
    }

    public string GetAreaJsonHash()
    {
        return FakeDataSourceWebGL.AREA_JSON_HASH;
    }

    public string GetLocalizedStringsJson()
    {
        return FakeDataSourceWebGL.LOCALIZED_STRINGS_JSON;
    }

    public string GetAreaId()
    {
        return FakeDataSourceWebGL.AREA_ID;
    }

    public string GetMyLocationJson()
    {
        return FakeDataSourceWebGL.LOCATION;
    }

    public string GetFriendPicturesJson()
    {
        return FakeDataSourceWebGL.USER_PICTURES_JSON;
    }

    public string GetFriendsLocationJson()
    {
        return FakeDataSourceWebGL.FRIENDS_LOCATIONS;
    }

    /// <summary>
    /// One-shot read: the stored command is returned once and the static field is emptied, so the
    /// next call gets string.Empty until MAP_COMMAND is set again.
    /// </summary>
    public string GetAndClearCommandJson()
    {
        string command = FakeDataSourceWebGL.MAP_COMMAND;
        FakeDataSourceWebGL.MAP_COMMAND = string.Empty;
        return command;
    }

    public void BackTouchedOnMap()
    {
        Debug.Log("Back touched, no action as running in Unity");
    }

    /// <summary>
    /// Unlike the editor version, this reports no debug mode, matching the Android and iOS
    /// implementations.
    /// </summary>
    public bool inDebug()
    {
        return false;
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
