/*
 * Loads localized UI strings once in Awake by parsing JSON from the app communication service into
 * LocalizationRo, then hands out single fields through plain accessors.
 */
using UnityEngine;

public class LocalizedStringProvider : MonoBehaviour
{
    public AppCommunication comms;
    private LocalizationRo strings;

    void Awake()
    {
        // comms must be assigned before Awake; accessors called before Awake find strings null.
        var json = comms.getAppCommunicationService().GetLocalizedStringsJson();
        strings = JsonUtility.FromJson<LocalizationRo>(json);
    }

    public string loading()
    {
        return strings.loading;
    }

    public string justNow()
    {
        return strings.justNow;
    }

    public string ago()
    {
        return strings.ago;
    }

    public string minute()
    {
        return strings.minute;
    }

    public string hour()
    {
        return strings.hour;
    }

    public string second()
    {
        return strings.second;
    }
}
