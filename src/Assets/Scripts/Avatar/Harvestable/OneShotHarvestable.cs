/*
 * Harvestable that, after every state change, disables its child colliders and nav mesh obstacles
 * in the COLLECTED state and re-enables them in any other state. The component arrays are cached
 * on first use, so later state changes reuse them.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;


using DraroZo;
using DraroZo.Avatar;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;

using UnityEngine.AI;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public class OneShotHarvestable : BaseHarvestable
    {
        private bool _updatingStatus = false;

        private Collider[] _colliders;
        private NavMeshObstacle[] _navMeshObstacles;

        protected override void Awake()
        {
            base.Awake();

            // Cleared here so that ChangeState gathers the child components on its first call and
            // reuses them afterwards.
            _colliders = null;
            _navMeshObstacles = null;
        }

        protected override void ChangeState(HarvestableStateIdentifier state, bool ignoreCurrent)
        {
            base.ChangeState(state, ignoreCurrent);

            // With no state data there is no state to compare, so the toggles are left as they
            // are.
            if (_stateData == null)
            {
                return;
            }

            // Toggling colliders for OneShot, we don't want it collected
            if(_colliders == null)
            {
                _colliders = GetComponentsInChildren<Collider>();
            }

            if(_colliders != null && _colliders.Length > 0)
            {
                for(int i = 0; i < _colliders.Length; ++i)
                {
                    // Skips entries destroyed since the array was cached.
                    if(_colliders[i] == null)
                    {
                        continue;
                    }

                    // Example: ChangeState(COLLECTED) disables every cached collider, and a later
                    // change to HARVESTABLE re-enables them.
                    _colliders[i].enabled = !(_stateData.CurrentState == HarvestableStateIdentifier.COLLECTED);
                }
            }

            if (_navMeshObstacles == null)
            {
                _navMeshObstacles = GetComponentsInChildren<NavMeshObstacle>();
            }

            if(_navMeshObstacles != null && _navMeshObstacles.Length > 0)
            {
                for(int i = 0; i < _navMeshObstacles.Length; ++i)
                {
                    if(_navMeshObstacles[i] == null)
                    {
                        continue;
                    }

                    _navMeshObstacles[i].enabled = !(_stateData.CurrentState == HarvestableStateIdentifier.COLLECTED);
                }
            }
        }
    }
}
