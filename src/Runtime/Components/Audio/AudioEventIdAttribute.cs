using System;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Marks a field that holds an audio event (its id, or its name in the audio data), so the inspector offers
    /// the events of Data/AudioData for it. It changes nothing at runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AudioEventIdAttribute : PropertyAttribute
    {
    }
}
