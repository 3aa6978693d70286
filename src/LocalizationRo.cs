/*
 * UI strings for loading text and for relative times such as ago, minute and hour.
 */
using System;

[Serializable]
public class LocalizationRo
{
    public string loading;
    public string justNow;
    public string ago;
    public string minute;
    public string hour;
    public string second;
}
