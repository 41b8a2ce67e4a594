/*
 * Lists the layers an onboarding finger target can use; AUTO is zero, so it is the default.
 */
using DraroZo.Avatar.UI;
using UnityEngine;

namespace DraroZo
{
    public enum OnboardingFingerTargetLayerIdentifier
    {
        AUTO = 0,
        UI = 1,
        WORLD = 2
    }
}
