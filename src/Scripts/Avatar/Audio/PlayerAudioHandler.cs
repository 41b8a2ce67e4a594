/*
 * Plays player sounds: one action when a chat message is sent, and footsteps chosen by the type of
 * tile the player stands on. Awake flattens the Inspector footstep entries into a dictionary keyed
 * by tile type. PlayFootstepAction asks the tile map controller for the tile under the player and
 * runs that entry's action through ExecuteAction. A missing controller, tile or mapping produces
 * no sound.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar.Audio
{
    /// <summary>
    /// Plays audio events from a player, delegating audio events based on where the player is located
    /// </summary>
    public class PlayerAudioHandler : BaseObjectAudioHandler
    {
        #region Unity Inspector Fields

        [SerializeField]
        private ObjectAudioHandlerActionTuple _actionOnChatMessageSend;

        [SerializeField]
        private FootstepSoundData[] _footstepData;

        #endregion Unity Inspector Fields

        #region Nested Classes

        [System.Serializable]
        private class FootstepSoundData
        {
            /// <summary>
            /// One entry can cover several tile types, but each tile type can belong to only one
            /// entry.
            /// </summary>
            public TileType[] TileTypes;
            public ObjectAudioHandlerActionTuple FootstepAction;
        }

        #endregion Nested Classes

        #region Private Members

        private Dictionary<TileType, FootstepSoundData> _footstepLookup;

        #endregion Private Members

        #region Unity Lifecycle

        private void Awake()
        {
            // Cache the footstep data for quick access
            _footstepLookup = new Dictionary<TileType, FootstepSoundData>();
            for (int i = 0; i < _footstepData.Length; ++i)
            {
                for (int j = 0; j < _footstepData[i].TileTypes.Length; ++j)
                {
                    // When two entries list the same tile type, the first entry keeps it. For
                    // example, a type listed in entries 0 and 2 maps to entry 0, and the
                    // occurrence in entry 2 is logged as an error and skipped.
                    if (_footstepLookup.ContainsKey(_footstepData[i].TileTypes[j])) 
                    {
                        Debug.LogErrorFormat("PlayerAudioHandler -- Duplicate footstep data with ID {0} at index {1},{2}. Skipping", _footstepData[i].TileTypes[j], i, j);
                        continue;
                    }
                    _footstepLookup.Add(_footstepData[i].TileTypes[j], _footstepData[i]);
                }
            }
        }

        #endregion Unity Lifecycle

        #region Public Methods

        /// <summary>
        /// Plays the chat message sent action
        /// </summary>
        public void PlayChatMessageSentAction()
        {
            ExecuteAction(_actionOnChatMessageSend);
        }

        /// <summary>
        /// Plays the footstep action
        /// </summary>
        public void PlayFootstepAction()
        {
            if (_tileMapController == null)
            {
                return;
            }
            // Get the tile at the position
            TileData currentTile = _tileMapController.GetTileAt(transform.position);
            if (currentTile == null)
            {
                return;
            }

            FootstepSoundData footsteps;
            // Tile types with no footstep entry stay silent; there is no default footstep sound.
            if (!_footstepLookup.TryGetValue(currentTile.TileType, out footsteps))
            {
                return;
            }
            ExecuteAction(footsteps.FootstepAction);
        }

        #endregion Public Methods
    }
}
