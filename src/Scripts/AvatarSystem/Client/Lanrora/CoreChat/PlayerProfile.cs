/*
 * Serializable player profile whose identity is only its LanroraTag string: Equals and GetHashCode
 * look at nothing else, so profiles with different names but the same tag are equal and a hashed
 * collection keeps just one. Every constructor chains to the nine-argument form. Implicit
 * operators copy fields to and from SyncedPlayerProfile.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using DraroZo.Services.Utils;

namespace DraroZo.Avatar
{
    [Serializable]
    public class PlayerProfile
    {
        public string Name;
        /// <summary>
        /// Plain string, not the LanroraTag class; it is the equality key.
        /// </summary>
        public string LanroraTag;
        public int AvatarId;
        public int CustomizationId;
        public string PersonalQuote;
        public int PlayerLevel;
        public bool IsOnline;
        public string Status;
        public string LocationId;
        
        /// <summary>
        /// Defaults are avatar and customization id 1, level 1, offline and empty strings.
        /// </summary>
        public PlayerProfile() : this(string.Empty, 1, 1, string.Empty, 1, string.Empty, false, string.Empty, string.Empty)
        {

        }

        /// <summary>
        /// Leaves the tag empty, so two profiles built here with different names still compare
        /// equal.
        /// </summary>
        public PlayerProfile(string playerName, int avatarId, int customizationId, string personalQuote) : this (playerName, avatarId, customizationId, personalQuote, 1, string.Empty, false, string.Empty, string.Empty)
        {
            
        }

        public PlayerProfile(string playerName, int avatarId, int customizationId, string personalQuote, int playerLevel, string lanroraTag, bool isOnline, string status, string locationId)
        {
            Name = playerName;
            AvatarId = avatarId;
            CustomizationId = customizationId;
            PersonalQuote = personalQuote;
            PlayerLevel = playerLevel;
            LanroraTag = lanroraTag;
            IsOnline = isOnline;
            Status = status;
            LocationId = locationId;
        }

        public override string ToString()
        {
            // IsOnline, Status and LocationId are not included.
            return string.Format("Player Name {0}, Lanrora Tag {1}, Avatar ID {2}, Customization ID {3}, Personal Quote {4}, Player Level {5}", Name, LanroraTag, AvatarId, CustomizationId, PersonalQuote, PlayerLevel);
        }

        public override bool Equals(object obj)
        {
            if (obj is PlayerProfile)
            {
                // String == compares by value, so two null tags are equal; a null obj fails the is
                // test and gives false.
                return (obj as PlayerProfile).LanroraTag == LanroraTag;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Null maps to 0 so that profiles Equals treats as equal, including null-tag pairs,
            // hash alike.
            return LanroraTag == null ? 0 : LanroraTag.GetHashCode();
        }

        #region Conversion Operators
        public static implicit operator PlayerProfile(SyncedPlayerProfile profile)
        {
            // IsOnline is not copied, so the result keeps false from the parameterless
            // constructor.
            return new PlayerProfile()
            {
                Name = profile.Name,
                LanroraTag = profile.LanroraTag,
                PersonalQuote = profile.PersonalQuote,
                AvatarId = profile.AvatarId,
                CustomizationId = profile.CustomizationId,
                PlayerLevel = profile.PlayerLevel,
                Status = profile.Status,
                LocationId = profile.LocationId
            };
        }

        public static implicit operator SyncedPlayerProfile(PlayerProfile profile)
        {
            return new SyncedPlayerProfile()
            {
                Name = profile.Name,
                LanroraTag = profile.LanroraTag,
                PersonalQuote = profile.PersonalQuote,
                AvatarId = profile.AvatarId,
                CustomizationId = profile.CustomizationId,
                PlayerLevel = profile.PlayerLevel,
                Status = profile.Status,
                LocationId = profile.LocationId,
            };
        }
        #endregion
    }
}
