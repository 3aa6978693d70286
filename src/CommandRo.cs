/*
 * A command name and three string data slots, all plain strings.
 */
using System;

[Serializable]
public class CommandRo
{
    public string command;
    public string data1;
    public string data2;
    public string data3;
}
