// Stand-in for the Unity engine: Debug, which prints log lines as they happen (drawing calls draw nothing).
using System;

namespace UnityEngine
{
    public enum LogType { Error, Warning, Log }

    public static class Debug
    {
        /// <summary>Every log line goes here; the host prints it, tests may read it.</summary>
        public static event Action<LogType, string> LogMessage;

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string line = type == LogType.Log ? text : (type == LogType.Warning ? "[warning] " : "[error] ") + text;
            if (LogMessage != null) LogMessage(type, line); else Console.WriteLine(line);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
