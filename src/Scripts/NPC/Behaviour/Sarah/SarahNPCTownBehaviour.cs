/*
 * Holds the settings and runtime fields for a fake-player NPC that switches between checking
 * production buildings and talking to players. Each state has serialized response groups for its
 * entry lines and its replies, and GetNextResponse walks each group's line chain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class SarahNPCTownBehaviour : BaseFakePlayerNPCBehaviour
    {
        enum SarahPatrollingStateIdentifier
        {
            NONE,
            PRODUCTION_BUILDING_CHECK,
            PLAYER_INTERACTION
        }

        [Serializable]
        class SarahChatResponseGroup
        {
            public int MinimumPlayers;
            public int MaximumPlayers;
            public string[] ResponseChain = new string[0];

            [SerializeField]
            bool _allowRandomStartIndex = true;

            /// <summary>
            /// The value -1 means no chain is in progress, so the next call starts a new one.
            /// </summary>
            int _currentResponse = -1;

            public bool GetNextResponse(out string response)
            {
                response = string.Empty;

                // A new chain may start at a random index from 0 to Length-1. Picking the last
                // index returns that line with false at once.
                if (_allowRandomStartIndex && _currentResponse == -1)
                {
                    _currentResponse = UnityEngine.Random.Range(0, ResponseChain.Length);
                }
                else
                {
                    _currentResponse++;
                }

                // Stepping past the end, as an empty chain does, yields false with an empty
                // response.
                if (_currentResponse >= ResponseChain.Length)
                {
                    _currentResponse = -1;
                    return false;
                }

                response = ResponseChain[_currentResponse];

                if (_currentResponse == ResponseChain.Length - 1)
                {
                    _currentResponse = -1;
                    return false;
                }

                return true;
            }
        }

        const string DEFAULT_PLAYER_NAME = "Friend";
        [SerializeField]
        SarahChatResponseGroup[] _productionCheckStateEnterMessages = null;
        [SerializeField]
        SarahChatResponseGroup[] _productionCheckStateResponses = null;
        [SerializeField]
        SarahChatResponseGroup[] _interactionStateEnterMessages = null;
        [SerializeField]
        SarahChatResponseGroup[] _interactionStateRandomDialogues = null;

        Dictionary<SarahPatrollingStateIdentifier, SarahChatResponseGroup> _currentStateResponseLookup;

        [Header("Production Check State")]
        [SerializeField]
        int _maxProductionBuildingsToCheck = 3;
        [SerializeField]
        float _productionBuildingCheckWaitTime = 4f;

        SarahPatrollingStateIdentifier _patrollingState = SarahPatrollingStateIdentifier.NONE;
        float _patrollingStateTimer;
        ProductionBuilding[] _productionBuildings;
        ProductionBuilding _currentProductionBuildingTarget;
        int _productionBuildingsLeft;

        [Header("Player Interaction State")]
        [SerializeField]
        float _playerResponseRadius = 5f;
        [SerializeField]
        float _playerDetectionDistance = 20f;
        [SerializeField]
        float _interactionStateDuration = 10f;
        [SerializeField]
        float _interactionStateDialogueCooldown = 0.5f;

        /// <summary>
        /// A set, so a player is counted as interacted-with only once.
        /// </summary>
        HashSet<UNETPlayer> _interactedPlayers = new HashSet<UNETPlayer>();
        List<UNETPlayer> _nearbyPlayers = new List<UNETPlayer>();
        UNETPlayer _closestUninteractedPlayer;
        float _interactionRepositionTimer;
    }
}
