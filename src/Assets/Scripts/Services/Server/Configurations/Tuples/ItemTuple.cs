/*
 * Serializable pair of an item id and an int value. ItemId gives the enum view and is excluded
 * from JSON.
 */
using System;

using DraroZo.Avatar;
using UnityEngine.Networking;


namespace DraroZo.Avatar
{
	[Serializable]
	public struct ItemTuple
	{
		public int Id;
		public int Value;

		[Newtonsoft.Json.JsonIgnore]
		public ItemIdentifier ItemId { get { return (ItemIdentifier)Id; } }
	}
}
