using UnityEngine;

public class AndroidAppCommunicationServiceImpl : AppCommunicationService
{
    private static string staticJavaClass = "com.zenlevio.ski.app.view.map.StaticDataHolder";

    public int GetSlopeLiftVersion()
    {
        int slopeLiftVersion = 0;
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			slopeLiftVersion = jClass.CallStatic<int>("getVersion");
		}
#endif
        return slopeLiftVersion;
    }

    public string GetAreaJson()
    {
        string area = "";
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			area = jClass.CallStatic<string>("getAreaJson");
		}
#endif
        return area;
    }

    public string GetAreaJsonHash()
    {
        string hash = "";
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			hash = jClass.CallStatic<string>("getAreaJsonHash");
		}
#endif
        return hash;
    }

    public string GetLocalizedStringsJson()
    {
        string strings = "";
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			strings = jClass.CallStatic<string>("getLocalizedStringsJson");
		}
#endif
        return strings;
    }

    public string GetAreaId()
    {
        string areaId = "";
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			areaId = jClass.CallStatic<string>("getLatestAreaId");
		}
#endif
        return areaId;
    }

    public string GetMyLocationJson()
    {
        string location = "";
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			location = jClass.CallStatic<string>("getLatestLocationJson");
		}
#endif
        return location;
    }

    public string GetFriendsLocationJson()
    {
        string location = "";
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			location = jClass.CallStatic<string>("getFriendsLocationJson");
		}
#endif
        return location;
    }

    public string GetAndClearCommandJson()
    {
        string location = "";
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			location = jClass.CallStatic<string>("getAndClearCommandJson");
		}
#endif
        return location;
    }

    public string GetFriendPicturesJson()
    {
        string pictures = "";
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			pictures = jClass.CallStatic<string>("getPicturesJson");
		}
#endif
        return pictures;
    }

    public void BackTouchedOnMap()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			jClass.CallStatic<string>("backClickedOnMap");
		}
#endif
    }

    public bool inDebug()
    {
        return false;
    }

    public void log(string message)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			jClass.CallStatic<string>("doLog", message);
		}
#endif
    }
    public void mapCrashed(string message, string stackTrace)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
		using(AndroidJavaClass jClass = new AndroidJavaClass(staticJavaClass))
		{
			jClass.CallStatic<string>("mapCrashed", message, stackTrace);
		}
#endif
    }
}
