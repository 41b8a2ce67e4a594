/*
 * Serializable pairing of a confirmation button type with its Unity UI Button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    [System.Serializable]
    public struct WorldConfirmationUIButton
    {
        public WorldConfirmationUIButtonIdentifier Type;
        public Button Button;
    }
}
