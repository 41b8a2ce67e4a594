/*
 * Flag set of quest triggers; AUTO_TRIGGER is zero, which means that no flag bits are set.
 */
using System;

namespace DraroZo.Avatar
{
    [Flags]
    public enum OnboardingQuestTriggerTypeIdentifier
    {
        AUTO_TRIGGER = 0, // 0
        GIVER_CHAT = 1,  // 00000000001 = 1
    }
}
