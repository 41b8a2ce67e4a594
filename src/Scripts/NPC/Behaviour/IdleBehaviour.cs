/*
 * Serializable NPC behaviour that adds no members to NPCBehaviour.
 */
using System;

namespace DraroZo.Avatar
{
	[Serializable]
	public class IdleBehaviour : NPCBehaviour
	{
	}
}
