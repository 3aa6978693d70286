using System;
using UnityEngine;

/// <summary>
/// Receives location and UI updates as strings and forwards them to the camera and terrain
/// singletons.
/// </summary>
public class AppCommunication : MonoBehaviour
{
    /// <summary>
    /// Chosen once, when the type is first used. If init throws, every later access fails with
    /// TypeInitializationException.
    /// </summary>
    private static AppCommunicationService appCommunicationService = init();

    /// <summary>
    /// Hands each exception that Unity logs to the host app as a crash. Joined once, with the service,
    /// so a reloaded scene does not report it again.
    /// </summary>
    static AppCommunication()
    {
        Application.logMessageReceived += (message, stackTrace, type) =>
        {
            if (type == LogType.Exception)
            {
                appCommunicationService.mapCrashed(message, stackTrace);
            }
        };
    }

    public AppCommunicationService getAppCommunicationService()
    {
        return appCommunicationService;
    }

    /// <summary>
    /// The editor on macOS or Windows gets fake data, and WebGL its own fake data; any platform other
    /// than Android, iOS or WebGL logs and throws.
    /// </summary>
    public static AppCommunicationService init()
    {
        var useTempData = false;

        // just for early testing
        if (useTempData || Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.WindowsEditor)
        {
            return new FakeAppCommunicationServiceImpl();
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            return new AndroidAppCommunicationServiceImpl();
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return new IosAppCommunicationServiceImpl();
        }

        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            return new FakeWebGLAppCommunicationServiceImpl();
        }

        string message = "App communication service was not initialized.";
        Debug.LogError(message);
        throw new Exception(message);
    }

    public void UpdateUI(float time)
    {
        MyCameraController.Instance.UpdateUI(time);
    }

    public void UpdateMyLocation(string str)
    {
        // Updates that arrive before the terrain and its updater exist are dropped, not queued.
        if (CreateTerrain.Instance != null && CreateTerrain.Instance.friendAndMeUpdater != null)
        {
            CreateTerrain.Instance.friendAndMeUpdater.SetMyLocationWithJSON(str);
        }
    }

    public void UpdateFriendsLocations(string str)
    {
        if (CreateTerrain.Instance != null && CreateTerrain.Instance.friendAndMeUpdater != null)
        {
            CreateTerrain.Instance.friendAndMeUpdater.SetFriendsLocationsWithJSON(str);
        }
    }
}
