/*
 * Builder behaviour that always reports a maximum wait and does nothing when freed.
 */
using System;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar
{
    [Serializable]
	public class BuilderBehaviour : MoveToBehaviour, IFreeBuilder
	{
        public TimeSpan GetTimeUntilFree()
        {
            return TimeSpan.MaxValue;
        }
        
        public void FreeUp()
        {
        }
	}
}
