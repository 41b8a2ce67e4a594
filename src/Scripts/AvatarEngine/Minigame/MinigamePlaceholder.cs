using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Script for placing in prefab that represents a generic minigame that does not yet have a unique identifier
    /// </summary>
    public class MinigamePlaceholder : BasePlaceholder
    {
        [SerializeField] protected MinigameIdentifier _minigameIdentifier;

        // ***** PUBLIC PROPERTIES *****

        public override PlaceholderTypeIdentifier Type => PlaceholderTypeIdentifier.MINIGAME_GENERIC;

        // ***** PUBLIC METHODS *****
        public override BaseStateData GenerateStateData(long uniqueId, TileMapController tileMapController)
        {
            SerializableVector3 pos = transform.position;

            BaseMinigameStateData dataToReturn = new BaseMinigameStateData(uniqueId, _minigameIdentifier, pos);
            return dataToReturn;
        }
    }
}
