/*
 * Tracks the on-screen keyboard height that native code reports as a string. Each report is parsed
 * into a float, republished through KeyboardHeightChanged and saved in PlayerPrefs, so a later
 * launch starts from the last known height instead of the 216 default. Initialize must run first,
 * because it hooks the native event and loads the cached value.
 */
using DraroZo.Services.Utils;
using System;
using UnityEngine;

namespace DraroZo.Services.Client
{
    public class NativeService : BaseService, IGameService
    {
        public NativeService() { }

        #region IGameService Interface implementation

        public override Type GetIType()
        {
            return typeof(NativeService);
        }

        public override void GoOnline()
        {
        }

        public override void GoOffline()
        {
        }

        #endregion

        // Events

        public event KeyboardHeightEventHandler KeyboardHeightChanged;
        /// <summary>
        /// Subscribers receive the already-parsed height, which is the same value just stored in
        /// KeyboardHeight.
        /// </summary>
        public delegate void KeyboardHeightEventHandler(float height);

        // Constants

        private const float DEFAULT_KEYBOARD_HEIGHT = 216;

        // Properties

        public float KeyboardHeight { get; private set; }

        public string BuildNumber
        {
            get
            {
                // Asks NativeVersion on every read; nothing is cached here.
                return NativeVersion.GetBuildNumber();
            }
        }

        // Initialization

        public override void Initialize()
        {
            // Only this handler is attached to the native event.
            NativeEvents.KeyboardHeightChanged += OnKeyboardHeightChanged;

            LoadCache();
        }

        // Response handlers

        private void OnKeyboardWillShowEvent(string msg)
        {
            float keyboardHeight;

            if (float.TryParse(msg, out keyboardHeight))
            {
                KeyboardHeight = keyboardHeight;
                if (KeyboardHeightChanged != null)
                {
                    KeyboardHeightChanged.Invoke(keyboardHeight);
                }

                UpdateCache();
            }
        }

        private void OnKeyboardHeightChanged(string msg)
        {
            float keyboardHeight;

            // A message that does not parse as a float under the current culture is ignored.
            // Height, event and cache all stay unchanged.
            if (float.TryParse(msg, out keyboardHeight))
            {
                KeyboardHeight = keyboardHeight;
                if (KeyboardHeightChanged != null)
                {
                    KeyboardHeightChanged.Invoke(keyboardHeight);
                }

                UpdateCache();
            }
        }

        // Cache

        private void LoadCache()
        {
            // Shares the "CachedKeyboardHeight" key with UpdateCache. It yields 216 when nothing
            // has been stored yet.
            KeyboardHeight = PlayerPrefs.GetFloat("CachedKeyboardHeight", DEFAULT_KEYBOARD_HEIGHT);
        }

        private void UpdateCache()
        {
            PlayerPrefs.SetFloat("CachedKeyboardHeight", KeyboardHeight);
        }
    }
}
