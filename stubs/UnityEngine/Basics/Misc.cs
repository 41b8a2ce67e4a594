// Stand-in for the rest of Unity's small engine statics: RectTransformUtility, the Android Java bridge (a plain stand-in for the device), MissingReferenceException, UnityEngine.Profiling.Profiler and UnityEngine.Assertions (its namespace only).
using System;

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // A pixel-perfect screen-space canvas snaps points to whole pixels; other canvases leave them as they are.
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas)
        {
            if (canvas == null || !canvas.pixelPerfect || canvas.renderMode == RenderMode.WorldSpace)
            {
                return point;
            }
            float scale = canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
            return new Vector2(Mathf.Round(point.x * scale) / scale, Mathf.Round(point.y * scale) / scale);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException()
        {
        }

        public MissingReferenceException(string message)
            : base(message)
        {
        }

        public MissingReferenceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    // There is no Java VM here: calls are logged and answer defaults; an object-typed static field is a stand-in object of that name.
    public class AndroidJavaObject : IDisposable
    {
        private readonly string _className;

        public AndroidJavaObject(string className, params object[] args)
        {
            _className = className;
            Debug.Log("AndroidJavaObject -- new " + className + "(" + string.Join(", ", args ?? new object[0]) + ")");
        }

        public void Call(string methodName, params object[] args) => Log("Call", methodName, args);

        public T Call<T>(string methodName, params object[] args)
        {
            Log("Call", methodName, args);
            return Default<T>(methodName);
        }

        public void CallStatic(string methodName, params object[] args) => Log("CallStatic", methodName, args);

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Log("CallStatic", methodName, args);
            return Default<T>(methodName);
        }

        public T Get<T>(string fieldName)
        {
            Log("Get", fieldName, null);
            return Default<T>(fieldName);
        }

        public void Set<T>(string fieldName, T val) => Log("Set", fieldName, new object[] { val });

        public T GetStatic<T>(string fieldName)
        {
            Log("GetStatic", fieldName, null);
            return Default<T>(fieldName);
        }

        public void SetStatic<T>(string fieldName, T val) => Log("SetStatic", fieldName, new object[] { val });

        public void Dispose()
        {
        }

        private void Log(string kind, string member, object[] args)
        {
            Debug.Log("AndroidJavaObject -- " + kind + " " + _className + "." + member + "(" + string.Join(", ", args ?? new object[0]) + ")");
        }

        private T Default<T>(string member)
        {
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
            {
                return (T)(object)new AndroidJavaObject(_className + "." + member);
            }
            return typeof(T) == typeof(string) ? (T)(object)string.Empty : default;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }
}

namespace UnityEngine.Profiling
{
    // Memory figures come from the .NET garbage collector.
    public static class Profiler
    {
        public static uint usedHeapSize => (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false));

        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalAllocatedBytes();
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().TotalCommittedBytes;
        public static long GetTotalUnusedReservedMemoryLong() => Math.Max(0L, GC.GetGCMemoryInfo().TotalCommittedBytes - GC.GetTotalMemory(false));
    }
}

// src imports UnityEngine.Assertions but calls none of it; a namespace needs a type to cross the assembly.
namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage)
            : base(userMessage == null ? message : message + "\n" + userMessage)
        {
        }
    }
}
