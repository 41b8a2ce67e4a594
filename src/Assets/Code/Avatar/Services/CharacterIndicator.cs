/*
 * Editor-created asset holding an array of pairs that map a character state identifier to a
 * sprite; CreateAssetMenu lists it under Data/CharacterIndicators.
 */
using DraroZo.Avatar.Animation;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    [System.Serializable]
    public class CharacterStateIndicator
    {
        public CharacterStateIdentifier Id;
        public Sprite                   Sprite;
    }

    [CreateAssetMenuAttribute(fileName = "CharacterIndicators", menuName = "Data/CharacterIndicators", order = 1)]
    public class CharacterIndicatorsScriptableObject : ScriptableObject
    {
        public CharacterStateIndicator[] Indicators;
    }
}
