/*
 * Marks out a box-shaped roaming region from the BoxCollider on the same object and checks world
 * positions against it. The check applies to character 0 and to the characters listed in
 * AreaCharacters.
 */
using UnityEngine;
using System.Collections.Generic;


namespace DraroZo.Avatar
{
    [RequireComponent(typeof(BoxCollider))]
    public class NPCRoamingArea : AvatarMonoBehaviour
    {
        public BoxCollider RoamingArea;

        public Transform SpawningPointsParent;

        public List<CharacterIdentifier> AreaCharacters = new List<CharacterIdentifier>();

        private void Awake()
        {
            Init();
        }

        // Use this for initialization
        void Init()
        {
            RoamingArea = GetComponent<BoxCollider>();

            if (RoamingArea == null)
            {
                Debug.LogError("You need to set the collider to the script");
                return;
            }
        }

        /// <summary>
        /// The int is cast to CharacterIdentifier and looked up in AreaCharacters, so any value not
        /// in the list gives false.
        /// </summary>
        public bool AffectsCharacter(int character)
        {
            return AreaCharacters.Contains((CharacterIdentifier)character);
        }

        /// <summary>
        /// Character 0 is always tested against the world-space bounds of the collider. A listed
        /// character is tested the same way. Any other character gets a warning and true, so with
        /// an empty AreaCharacters, character 3 is accepted anywhere.
        /// </summary>
        public bool PositionValid(Vector3 position, int character = 0)
        {
            if (AffectsCharacter(character) || character == 0)
            {
                return RoamingArea.bounds.Contains(position);
            }
            else
            {
                Debug.LogWarning("This script does not affect character " + character);
                return true;
            }
        }
    }
}
