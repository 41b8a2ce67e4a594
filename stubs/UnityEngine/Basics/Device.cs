// Stand-in for Unity's device-facing statics (Screen, Input, Touch, SystemInfo, QualitySettings, TouchScreenKeyboard): a 1920x1080 screen with no input device.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        // Settable here (Unity's are the device's) so that tests and the host can pick the size.
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    // No device is attached: no touches, no buttons, no keys, no axes.
    public static class Input
    {
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static Vector3 mousePosition => Vector3.zero;

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.", nameof(index));
        }

        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(string name) => false;
        public static float GetAxis(string axisName) => 0f;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always true here; Unity reports what the running graphics device supports.
        /// </summary>
        public static bool supports3DTextures => true;
    }

    public static class QualitySettings
    {
        private static int _level = 2;

        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }

        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            _level = Mathf.Clamp(index, 0, names.Length - 1);
        }
    }

    // The on-screen keyboard: Open gives a keyboard that stays visible until it is made inactive or done.
    public class TouchScreenKeyboard
    {
        public enum Status
        {
            Visible,
            Done,
            Canceled,
            LostFocus,
        }

        private static TouchScreenKeyboard _current;
        private bool _active;

        private TouchScreenKeyboard(string text, TouchScreenKeyboardType keyboardType)
        {
            this.text = text ?? string.Empty;
            type = keyboardType;
        }

        public static bool hideInput { get; set; }
        /// <summary>
        /// Always true here, while Unity reports whether the platform has an on-screen keyboard,
        /// which most desktops do not.
        /// </summary>
        public static bool isSupported => true;
        public static bool visible => _current != null && _current._active;
        /// <summary>
        /// A visible keyboard is taken to cover the full width and 40 percent of the height: 1920
        /// by 432 at the default screen size.
        /// </summary>
        public static Rect area => visible ? new Rect(0f, 0f, Screen.width, Screen.height * 0.4f) : new Rect(0f, 0f, 0f, 0f);

        public string text { get; set; }
        public TouchScreenKeyboardType type { get; }
        public Status status { get; private set; } = Status.Visible;
        public bool done => status == Status.Done;
        public int characterLimit { get; set; }

        public bool active
        {
            get => _active;
            set
            {
                _active = value;
                if (value)
                {
                    _current = this;
                    status = Status.Visible;
                }
                else if (status == Status.Visible)
                {
                    status = Status.LostFocus;
                }
            }
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
        {
            TouchScreenKeyboard keyboard = new TouchScreenKeyboard(text, keyboardType) { characterLimit = characterLimit };
            keyboard.active = true;
            return keyboard;
        }
    }
}
