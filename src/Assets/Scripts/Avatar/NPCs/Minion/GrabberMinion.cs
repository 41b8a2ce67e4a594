/*
 * Minion whose visible graphics group moves separately from its own transform. Each client frame,
 * the graphics slide toward a stored position at the default speed. It registers grabber idle,
 * freeze and two move behaviours. It also exposes a target building and an optional attack target
 * transform.
 */
using System.Collections.Generic;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;
using System;

namespace DraroZo.Avatar
{
    public partial class GrabberMinion : BaseMinion
    {
        [SerializeField]
        private GameObject _graphicsGroup;
        private static readonly List<long> _targetedBuildings = new List<long>();

        private DateTime _nextActionTime;
        private ProductionBuilding _targetBuilding;
        private Vector3 _graphicGroupPosition;

        public ProductionBuilding TargetBuilding => _targetBuilding;


        [SerializeField]
        private Transform _attackTarget;

        /// <summary>
        /// Falls back to the minion's own transform when no separate attack target is assigned.
        /// </summary>
        public override Transform AttackTarget => _attackTarget != null ? _attackTarget : base.AttackTarget;

        public Vector3 GraphicGroupPosition => _graphicGroupPosition;

        public override void OnStartClient()
        {
            base.OnStartClient();
            if (_graphicsGroup != null)
            {
                // Places the graphics at the stored position when the client starts, so they do
                // not slide in from the prefab position.
                _graphicsGroup.transform.position = _graphicGroupPosition;
            }
        }

        protected override void OnClientUpdate()
        {
            base.OnClientUpdate();
            if (_graphicsGroup != null)
            {
                // MoveTowards caps each step at speed times frame time and never overshoots. For
                // example, speed 3 over 0.02 s moves at most 0.06 units.
                _graphicsGroup.transform.position = Vector3.MoveTowards(_graphicsGroup.transform.position, _graphicGroupPosition, _defaultSpeed * Time.deltaTime);
            }
        }

        protected override void OnServerUpdate()
        {
        }

        protected override void SetupBehaviours()
        {
            TryAddBehaviour<GrabberIdleBehaviour>(NPCBehaviourIdentifier.IDLE);
            TryAddBehaviour<GrabberFreezeTargetBehaviour>(NPCBehaviourIdentifier.ENEMY_SPECIAL);
            TryAddBehaviour<GrabberMoveNextToTargetBehaviour>(NPCBehaviourIdentifier.GRABBER_MOVE_NEXT_TO_TARGET);
            TryAddBehaviour<GrabberMoveOntoTargetBehaviour>(NPCBehaviourIdentifier.GRABBER_MOVE_ONTO_TARGET);
        }
    }
}
