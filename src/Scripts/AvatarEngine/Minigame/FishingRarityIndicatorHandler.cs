using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// The row of rarity marks on the fishing UI: the more lures are active, the rarer the fish that bite,
    /// and the more marks are lit.
    /// </summary>
    public class FishingRarityIndicatorHandler : MonoBehaviour
    {
        [SerializeField] private GameObject[] _rarityLevelIndicators;

        /// <summary>
        /// Lights the first <paramref name="rarityLevel"/> marks and hides the others.
        /// </summary>
        public void SetRarityLevel(int rarityLevel)
        {
            if (_rarityLevelIndicators == null)
            {
                return;
            }

            for (int i = 0; i < _rarityLevelIndicators.Length; i++)
            {
                GameObjectUtils.SetGameObjectActive(_rarityLevelIndicators[i], i < rarityLevel);
            }
        }
    }
}
