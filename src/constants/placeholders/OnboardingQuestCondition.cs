/*
 * Serializable onboarding quest condition that combines a condition type, an id, a value and an
 * integer comparison.
 */
using System;

namespace DraroZo.Avatar
{
    [Serializable]
    public struct OnboardingQuestCondition
    {
        public OnboardingQuestConditionTypeIdentifier Type;
        public int Id;
        public int Value;
        public IntegerComparisonIdentifier Comparison;
    }
}
