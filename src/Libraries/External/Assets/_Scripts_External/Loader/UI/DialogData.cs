/*
 * Carries a custom popup's header, icon path and info text, and its confirm and cancel callbacks
 * with their labels.
 */
using System;

using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Handoff datatype for custom popup data.
    /// </summary>
    public struct PopupDataTuple
    {
        public string PopupHeader;
        public string PopupIconPath;
        public string PopupInfo;
        public Action ConfirmCallback;
        public string ConfirmText;
        public Action CancelCallback;
        public string CancelText;
    }
}
