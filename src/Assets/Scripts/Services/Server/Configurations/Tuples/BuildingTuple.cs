/*
 * Pairs a building id with an int value; BuildingId casts the id to the enum.
 */
using System;

namespace DraroZo.Avatar
{
	[Serializable]
	public struct BuildingTuple
	{
		public int Id;
		public int Value;

		public BuildingIdentifier BuildingId { get { return (BuildingIdentifier)Id; } }
	}
}
