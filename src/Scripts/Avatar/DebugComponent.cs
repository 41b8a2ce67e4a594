/*
 * Deactivates its GameObject in Awake when the current build type lies outside a configurable flag
 * mask.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
    public class DebugComponent : AvatarMonoBehaviour
    {
        [SerializeField]
        [EnumFlags]
        private BuildTypeIdentifier _visibilityMask = BuildTypeIdentifier.BRANCH | BuildTypeIdentifier.DEV;

        private void Awake()
        {
            // The OR leaves the mask unchanged only when every build-type bit is already set in
            // it.
            bool visibility = (_visibilityMask | GameConfig.BuildType) == _visibilityMask;
            SetVisibility(visibility);
        }

        private void SetVisibility(bool visibility)
        {
            gameObject.SetActive(visibility);
        }
    }
}
