// Stand-in for Unity's Debug: the Log family prints to the console (warnings and errors marked as such).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write(null, message);

        /// <summary>
        /// The context is ignored in this stub, while Unity uses it to link the Console entry to
        /// that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(null, message);

        public static void LogFormat(string format, params object[] args) => Write(null, Format(format, args));

        public static void LogFormat(Object context, string format, params object[] args) => Write(null, Format(format, args));

        public static void LogWarning(object message) => Write("Warning", message);

        public static void LogWarning(object message, Object context) => Write("Warning", message);

        public static void LogWarningFormat(string format, params object[] args) => Write("Warning", Format(format, args));

        public static void LogWarningFormat(Object context, string format, params object[] args) => Write("Warning", Format(format, args));

        public static void LogError(object message) => Write("Error", message);

        public static void LogError(object message, Object context) => Write("Error", message);

        public static void LogErrorFormat(string format, params object[] args) => Write("Error", Format(format, args));

        public static void LogErrorFormat(Object context, string format, params object[] args) => Write("Error", Format(format, args));

        public static void LogException(Exception exception) => Write("Exception", exception);

        public static void LogException(Exception exception, Object context) => Write("Exception", exception);

        private static string Format(string format, object[] args)
        {
            try
            {
                return args == null || args.Length == 0 ? format : string.Format(format, args);
            }
            catch (FormatException)
            {
                // A bad format string falls back to the raw format plus the arguments here, while
                // Unity's LogFormat throws a FormatException.
                return format + " " + string.Join(", ", args);
            }
        }

        private static void Write(string kind, object message)
        {
            string text = message is Object o && (object)o != null ? o.ToString() : message?.ToString() ?? "Null";
            Console.Out.WriteLine(kind == null ? text : kind + ": " + text);
        }
    }
}
