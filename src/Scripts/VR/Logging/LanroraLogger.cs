/*
 * A logger object whose level-named methods all forward to UnityEngine.Debug.Log or LogFormat, so
 * every level, Error and Fatal included, appears as an ordinary log entry. Plain overloads pass
 * the message object through, exception overloads append the exception's message after a comma,
 * and Format overloads hand the format and arguments to LogFormat.
 */
using System;
using UnityEngine;

    public class LanroraLogger
    {
        public static string path;

        private static bool _isInitialized = false;

        /// <summary>
        /// The type argument is not stored or used; every instance behaves the same.
        /// </summary>
        public LanroraLogger(Type type)
        {

        }

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used.
        /// </summary>
        static LanroraLogger()
        {
            Initialize();
        }

        private static void Initialize()
        {

        }

        public void Debug(object message)
        {
            // The full UnityEngine.Debug name is needed because this class's own Debug methods
            // would otherwise be found first.
            UnityEngine.Debug.Log(message);
        }

        public void Info(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void Warn(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void Error(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public void Fatal(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        /// <summary>
        /// Only t.Message is logged, not the stack trace, and t is dereferenced unchecked, so a
        /// null exception throws NullReferenceException.
        /// </summary>
        public void Debug(object message, Exception t)
        {
            UnityEngine.Debug.LogFormat("{0},{1}", message, t.Message);
        }

        public void Info(object message, Exception t)
        {
            UnityEngine.Debug.LogFormat("{0},{1}", message, t.Message);
        }

        public void Warn(object message, Exception t)
        {
            UnityEngine.Debug.LogFormat("{0},{1}", message, t.Message);
        }

        public void Error(object message, Exception t)
        {
            UnityEngine.Debug.LogFormat("{0},{1}", message, t.Message);
        }

        public void Fatal(object message, Exception t)
        {
            UnityEngine.Debug.LogFormat("{0},{1}", message, t.Message);
        }

        /// <summary>
        /// The format uses string.Format placeholders, e.g. ("{0} of {1}", 3, 5) logs "3 of 5".
        /// </summary>
        public void DebugFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public void InfoFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public void WarnFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public void FatalFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        /// <summary>
        /// The provider is ignored, so these behave exactly like the overloads without it.
        /// </summary>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }

        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }
    }
