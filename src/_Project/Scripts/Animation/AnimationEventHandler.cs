/*
 * Relays an animation event identifier to subscribers of AnimationEventCalled; CallEvent does
 * nothing when nobody has subscribed.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	public class AnimationEventHandler : MonoBehaviour 
	{
		public delegate void AnimationEventCallHandler(AnimationEventIdentifier eventId);
		public event AnimationEventCallHandler AnimationEventCalled;

		public void CallEvent(AnimationEventIdentifier eventId)
		{
			if (AnimationEventCalled != null)
				AnimationEventCalled(eventId);
		}
	}
}
