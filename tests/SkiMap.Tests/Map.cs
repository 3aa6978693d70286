using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scene as the Android app hosts it: the holder is filled from the sample area, the
/// scene is loaded and focused, and frames run at 30 a second. Every test starts from a fresh engine.
/// </summary>
public static class Map
{
    public static readonly List<string> Errors = new List<string>();
    static bool started;

    public static void Load(float seconds = 2, bool debug = false)
    {
        if (!started)
        {
            started = true;
            Application.platform = RuntimePlatform.Android;
            Screen.SetResolution(1080, 1920, true);
            Screen.dpi = 326;
            Time.captureFramerate = 30;
            Application.logMessageReceived += (text, stack, type) => {
                if (type == LogType.Error || type == LogType.Exception) {
                    Errors.Add(text);
                }
            };
        }
        Engine.Reset();
        Errors.Clear();
        StaticDataHolder.version = 0;
        StaticDataHolder.areaJson = FakeDataSource.AREA_JSON;
        StaticDataHolder.areaJsonHash = FakeDataSource.AREA_JSON_HASH;
        StaticDataHolder.localizedStringsJson = FakeDataSource.LOCALIZED_STRINGS_JSON;
        StaticDataHolder.areaId = FakeDataSource.AREA_ID;
        StaticDataHolder.locationJson = FakeDataSource.LOCATION;
        StaticDataHolder.friendsLocationJson = FakeDataSource.FRIENDS_LOCATIONS;
        StaticDataHolder.picturesJson = FakeDataSource.USER_PICTURES_JSON;
        StaticDataHolder.commandJson = "";
        MapScene.Register(debug);
        SceneManager.LoadScene(0);
        Engine.SendFocus(true);
        Run(seconds);
    }

    public static void Run(float seconds)
    {
        for (int frame = 0; frame < seconds * 30; frame++)
        {
            Engine.RunFrame();
        }
    }

    // Taps the object's button, as the touch device does.
    public static void Tap(GameObject button)
    {
        button.GetComponent<Button>().OnPointerClick(new PointerEventData(null));
    }

    public static T[] All<T>() where T : Object
    {
        return Object.FindObjectsOfType<T>();
    }

    public static Transform Camera
    {
        get { return UnityEngine.Camera.main.transform; }
    }
}
