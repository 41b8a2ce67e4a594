/*
 * Holds a character's serializable position data plus an id fixed at construction. CurrentPosition
 * and TargetPosition both start at the given position, so a new character has no pending movement.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar
{
    [Serializable]
    public class CharacterStateData : BaseStateData
    {
        // SERIALIZATION
        public SerializableVector3 CurrentPosition;
        public SerializableVector3 TargetPosition;
        protected int _characterId;

        public CharacterStateData(int characterId, SerializableVector3 position, long uniqueId) : base(uniqueId)
        {
            _characterId = characterId;
            CurrentPosition = position;
            TargetPosition = position;
        }

        public int CharacterId => _characterId;
    }
}
