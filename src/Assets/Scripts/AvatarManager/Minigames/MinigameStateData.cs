/*
 * Minigame state record that adds a world origin and a minigame identifier to BaseStateData. Both
 * are set only in the constructor, and BaseMinigame prefers this identifier when building its
 * tutorial key.
 */
using Newtonsoft.Json;

namespace DraroZo.Avatar {
    public class BaseMinigameStateData : BaseStateData {
        private SerializableVector3 _origin = null;
        private MinigameIdentifier _minigameIdentifier;

        public BaseMinigameStateData(long uniqueId, MinigameIdentifier minigameIdentifier, SerializableVector3 origin) : base(uniqueId) {
            _origin = origin;
            _minigameIdentifier = minigameIdentifier;
        }

        public SerializableVector3 Origin { get { return _origin; } }
        public MinigameIdentifier MinigameIdentifier { get { return _minigameIdentifier; } }
    }
}
