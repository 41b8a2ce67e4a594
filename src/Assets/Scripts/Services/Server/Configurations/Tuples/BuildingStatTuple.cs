/*
 * Pairs a raw building stat id with a float value; StatId casts the id to the enum.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	public struct BuildingStatTuple
	{
		public int Id;
		public float Value;

		public BuildingStatIdentifier StatId
		{
			get { return (BuildingStatIdentifier)Id; }
		}
	}
}
