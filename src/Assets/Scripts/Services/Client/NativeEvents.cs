using UnityEngine;

namespace DraroZo.Services.Utils
{
    /// <summary>
    /// The game's bridge to its native (iOS/Android) plugin: the plugin sends its messages to this component on the
    /// runtime object, and they are raised here as events. On a machine without the native plugin (and without an
    /// on-screen keyboard) nothing sends, so the events are only held.
    /// </summary>
    public class NativeEvents : MonoBehaviour
    {
        public delegate void NativeEventHandler(string message);

        /// <summary>
        /// The on-screen keyboard's height changed; the message is the height, as text.
        /// </summary>
        public static event NativeEventHandler KeyboardHeightChanged;

        public static void AttachToGameObject(GameObject gameObject)
        {
            if (gameObject != null)
            {
                gameObject.AddComponent<NativeEvents>();
                Debug.Log(string.Format("Attached native events to {0}", gameObject.name));
                return;
            }

            throw new System.Exception("gameObject missing for NativeEvents");
        }

        // Sent by the native plugin.
        private void OnKeyboardHeightChanged(string message)
        {
            KeyboardHeightChanged?.Invoke(message);
        }
    }
}
