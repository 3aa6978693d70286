/*
 * Reads each value from PlayerPrefs under a key prefixed unitybridge_, so data from the iOS side
 * arrives only through those keys. A missing key yields the PlayerPrefs default: 0 for the
 * version, an empty string for the rest. Back presses, logs and crash reports are not passed on.
 */
using UnityEngine;

public class IosAppCommunicationServiceImpl : AppCommunicationService
{
    public int GetSlopeLiftVersion()
    {
        return PlayerPrefs.GetInt("unitybridge_SlopeLiftVersion");
    }
    public string GetAreaJson()
    {
        return PlayerPrefs.GetString("unitybridge_AreaJSON");
    }
    public string GetAreaJsonHash()
    {
        return PlayerPrefs.GetString("unitybridge_AreaJSONHash");
    }
    public string GetLocalizedStringsJson()
    {
        return PlayerPrefs.GetString("unitybridge_LocalizedStrings");
    }
    public string GetAreaId()
    {
        return PlayerPrefs.GetString("unitybridge_areaID");
    }
    public string GetMyLocationJson()
    {
        return PlayerPrefs.GetString("unitybridge_myLocation");
    }
    public string GetFriendsLocationJson()
    {
        return PlayerPrefs.GetString("unitybridge_friendsLocations");
    }
    public string GetAndClearCommandJson()
    {
        // Reading and then blanking the key makes each command one-shot: a second call returns an
        // empty string until the key is written again.
        string command = PlayerPrefs.GetString("unitybridge_command");
        PlayerPrefs.SetString("unitybridge_command", "");
        return command;
    }
    public string GetFriendPicturesJson()
    {
        return PlayerPrefs.GetString("unitybridge_pictures");
    }
    /// <summary>
    /// Empty, so a back touch has no effect on iOS.
    /// </summary>
    public void BackTouchedOnMap()
    {
    }

    public bool inDebug()
    {
        return false;
    }

    public void log(string message)
    {
    }
    /// <summary>
    /// Empty, so exceptions that AppCommunication's log hook forwards here are dropped on iOS.
    /// </summary>
    public void mapCrashed(string message, string stackTrace)
    {
    }
}
