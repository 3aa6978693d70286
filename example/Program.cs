// Starts the map as the Unity editor does: the editor platform (so the map reads FakeDataSource), a phone
// screen, scene 0 loaded and focused, then frames at 30 a second for the seconds given (default 10). The word
// debug after them adds the debug tools to the scene.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 10;
        Application.platform = RuntimePlatform.WindowsEditor;
        Screen.SetResolution(1080, 1920, true);
        Screen.dpi = 326;
        Time.captureFramerate = 30;
        MapScene.Register(args.Length > 1 && args[1] == "debug");
        SceneManager.LoadScene(0);
        Engine.SendFocus(true);
        for (int frame = 0; frame < seconds * 30; frame++)
        {
            Engine.RunFrame();
        }
    }
}
