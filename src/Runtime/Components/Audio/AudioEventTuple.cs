using System;

namespace DraroZo.Avatar.Audio
{
    [Serializable]
    /// <summary>
    /// Contains information on how an AudioEvent should be handled.
    /// </summary>
    public struct AudioEventTuple
    {
        [AudioEventId]
        public int Id; // AudioEvent.Id
        
        // If this event should follow its SoundOrigin's position, defaults to false
        public bool FollowSource;
        
        public AudioEventDuplicateActionIdentifier DuplicateAction;
        
        /// <summary>
        /// Determines if the event should be persistent in memory,
        /// rather than being cleaned up on every scene change if not needed.
        ///
        /// Defaults to false to avoid unnecessary memory usage.
        /// </summary>
        public bool KeepInMemory;
    }
}
