/*
 * Serializable pairing of an audio event index with the handler action to apply to it.
 */
using System;
using DraroZo.Avatar.Audio;

namespace DraroZo.Avatar
{
    [Serializable]
    public struct ObjectAudioHandlerActionTuple
    {
        public int EventIndex;
        public AudioHandlerActionIdentifier Action;
    }
}
