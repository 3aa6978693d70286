// Stand-in for Unity's engine (UnityEngine): Debug, logging to standard output (messages) or
// standard error (errors and exceptions) and raising Application.logMessageReceived.
using System;

namespace UnityEngine {
    public static class Debug {
        public static void Log(object message) => Write(message, LogType.Log, "");
        public static void LogWarning(object message) => Write(message, LogType.Warning, "");
        public static void LogError(object message) => Write(message, LogType.Error, Environment.StackTrace);
        public static void LogException(Exception exception) =>
            Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");

        static void Write(object message, LogType type, string stackTrace) {
            string text = message?.ToString() ?? "Null";
            (type == LogType.Log || type == LogType.Warning ? Console.Out : Console.Error).WriteLine(
                type == LogType.Exception ? text + "\n" + stackTrace : text);
            Application.Logged(text, stackTrace, type);
        }
    }
}
