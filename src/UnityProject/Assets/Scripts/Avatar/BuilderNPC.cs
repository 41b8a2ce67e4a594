/*
 * An NPC that builds. It can be bound to a BuilderBuilding, and one frame after Start it checks
 * any BUILD_TARGET saved in its state data. A bound builder drops the saved target. An unbound one
 * keeps it only while the target building exists and is still under construction, and may then
 * warp to that building's interaction point. SetupBehaviours registers the builder, idle,
 * following and onboarding behaviours.
 */
using System.Collections;
using UnityEngine;

namespace DraroZo.Avatar
{
    [RequireComponent(typeof(NPCMotor))]
    public class BuilderNPC : NPC
    {
        private BuilderBuilding _parentBuilding;
        public BuilderBuilding ParentBuilding
        {
            get
            {
                return _parentBuilding;
            }
        }

        protected override void Start()
        {
            base.Start();
            StartCoroutine(this.GetBuildTarget());
        }

        private IEnumerator GetBuildTarget()
        {
            // Without state data there is no saved target to check, so the coroutine ends at once.
            if (StateData == null)
            {
				yield break;
            }
            // Waits one frame before reading ParentBuilding, so a SetParentBuilding call made in
            // the same frame as Start is seen.
            yield return null;
            if (ParentBuilding != null)
            {
                //This unit is supposed to be a constructor for its parent building - Nothing carried over from last state.
                StateData.RemoveStateInfo(StateInfoIdentifier.BUILD_TARGET);
            }
            else if (StateData.GetStateInfo(StateInfoIdentifier.BUILD_TARGET, out long targetId))
            {
                // The saved target is looked up by the long id read from the state info.
                BaseBuilding targetBuilding = DraroZo.Avatar.BaseBuilding.GetBuildingWithUniqueId(targetId);
                if (targetBuilding == null || !targetBuilding.StateData.IsStateActive(BuildingStateIdentifier.UNDER_CONSTRUCTION))
                {
					//Supposed target building no longer under construction, or it ceased to exist.
                    StateData.RemoveStateInfo(StateInfoIdentifier.BUILD_TARGET);
                }
                else
                {
                    BuilderBehaviour builderBehaviour = this.BeginBuilderBehaviour(this.ParentBuilding);
					//Warp to construction point.
                    if (builderBehaviour != null)
                    {
                        _motor.WarpTo(targetBuilding.GetInteractionPoint());
                    }
                }
            }
        }

        public BuilderBehaviour BeginBuilderBehaviour(BuilderBuilding parentBuilding = null)
        {
			return null;
        }

        public void SetParentBuilding(BuilderBuilding parentBuilding)
        {
            // A null building is ignored, so any existing parent is kept; a valid one is stored
            // here and also registers this builder with the building.
            if (parentBuilding == null)
            {
				return;
            }
            _parentBuilding = parentBuilding;
            parentBuilding.RegisterBuilder(this);
        }

        protected override void SetupBehaviours()
        {
            this.TryAddBehaviour<BuilderBehaviour>(NPCBehaviourIdentifier.BUILDER);
            this.TryAddBehaviour<IdleBehaviour>(NPCBehaviourIdentifier.IDLE);
            this.TryAddBehaviour<FollowingBehaviour>(NPCBehaviourIdentifier.FOLLOWING);
            this.TryAddBehaviour<OnboardingBehaviour>(NPCBehaviourIdentifier.ONBOARDING);
        }
    }
}
