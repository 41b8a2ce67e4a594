using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Used on a Player's Own Building thats World Position Needed by the Onboarding Click Controller
    ///  NOTES:
    ///     - The World Position should equate to the center of a BoxCollider within the GameObject
    /// </summary>
    public class OnboardingClickableBuilding : OnboardingClickableObject
    {
        /// <summary>
        /// The BoxCollider that represents the Perfect Maximum Bounds of the Building in the World
        /// </summary>
        [SerializeField] private BoxCollider _buildingCollider = null;

        /// <summary>
        /// What the Center Position of the Colliders Supposed To Represent
        /// </summary>
        public override Vector3 Position
        {
            get 
            {
                // If nothing is assigned, a BoxCollider on this GameObject is used and cached.
                // Without one, the transform's position is used.
                if(_buildingCollider == null)
                {
                    _buildingCollider = GetComponent<BoxCollider>();
                    if(_buildingCollider == null) 
                    { 
                        return transform.position; 
                    }
                }

                // The collider center is local, so it gets this transform's position, rotation and
                // scale. With center (0,1,0), scale 2 and no rotation, the point is 2 units above
                // the transform.
                return transform.TransformPoint(_buildingCollider.center);
            }
        }
    }
}
