// Stand-in for Unity's UnityEngine.Debug: headless; writes to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Always false, while Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Write(LogType.Log, message, ""); }

        public static void LogWarning(object message) { Write(LogType.Warning, message, ""); }

        public static void LogError(object message) { Write(LogType.Error, message, Environment.StackTrace); }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            if (type == LogType.Log) Console.WriteLine(text);
            else if (type == LogType.Warning) Console.WriteLine("Warning: " + text);
            else Console.Error.WriteLine(type + ": " + (type == LogType.Exception ? stackTrace : text));
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}
