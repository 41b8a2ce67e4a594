/*
 * Serializable set of animator parameter names plus a Duration paired with a HasDuration flag; the
 * empty constructor leaves every field at its default.
 */
using System;

namespace DraroZo.Avatar
{
    [Serializable]
    public class AnimationDataTuple
    {
        public string BoolParameterName;
        public string TriggerParameterName;
        public bool HasDuration;
        public float Duration;

        public AnimationDataTuple()
        {
            //nothing to do
        }
    }
}
