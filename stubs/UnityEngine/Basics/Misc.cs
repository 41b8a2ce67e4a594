// Stand-in for the rest of Unity's small engine statics: RectTransformUtility, the Android Java bridge (a plain stand-in for the device), MissingReferenceException, UnityEngine.Profiling.Profiler and UnityEngine.Assertions.Assert.
using System;
using System.Collections.Generic;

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

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
            {
                return false;
            }
            Vector3 world;
            if (cam == null)
            {
                world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                Vector3 normal = rect.rotation * Vector3.back;
                float denominator = Vector3.Dot(ray.direction, normal);
                if (Math.Abs(denominator) < 1E-06f)
                {
                    return false;
                }
                float distance = Vector3.Dot(rect.position - ray.origin, normal) / denominator;
                world = ray.GetPoint(distance);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }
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

        public string ClassName => _className;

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
        public static bool enabled { get; set; }
        public static uint usedHeapSize => (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false));
        public static long usedHeapSizeLong => GC.GetTotalMemory(false);

        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalAllocatedBytes();
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().TotalCommittedBytes;
        public static long GetTotalUnusedReservedMemoryLong() => Math.Max(0L, GC.GetGCMemoryInfo().TotalCommittedBytes - GC.GetTotalMemory(false));

        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage)
            : base(userMessage == null ? message : message + "\n" + userMessage)
        {
        }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions)
            {
                throw new AssertionException(message, userMessage);
            }
            Debug.LogError("Assertion failed. " + message + (userMessage == null ? string.Empty : "\n" + userMessage));
        }

        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition)
            {
                Fail("Value was False", message);
            }
        }

        public static void IsFalse(bool condition, string message = null)
        {
            if (condition)
            {
                Fail("Value was True", message);
            }
        }

        public static void IsNull(object value, string message = null)
        {
            if (!IsNullValue(value))
            {
                Fail("Value was not Null", message);
            }
        }

        public static void IsNotNull(object value, string message = null)
        {
            if (IsNullValue(value))
            {
                Fail("Value was Null", message);
            }
        }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual))
            {
                Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
            }
        }

        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual))
            {
                Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
            }
        }

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance = 1E-05f, string message = null)
        {
            if (Math.Abs(expected - actual) > tolerance)
            {
                Fail("Values are not close enough.\nExpected: " + expected + " == " + actual, message);
            }
        }

        // A destroyed UnityEngine.Object counts as null, as Unity's own asserts treat it.
        private static bool IsNullValue(object value) => value == null || (value is Object o && o == null);
    }
}
