/*
 * Describes one item type. It reports Name as InternalName and casts the raw Id and Category ints
 * to ItemIdentifier and ItemCategoryIdentifier for typed use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace DraroZo.Avatar
{
	public class ItemConfigData : BaseConfigData
	{
		public int Category;
		public int Type;
		public string Name;
		public string Description;
		public string IconPath;
		public string PrefabPath;
		public bool InventoryOnly;
		public bool CanBePickedUpByOthers;
		public List<int> BuildingHints;
		public SerializableVector2i ItemSize;

		public override string InternalName	{ get { return Name; } }

		public ItemIdentifier ItemId	{ get { return (ItemIdentifier)Id; } }

		public ItemCategoryIdentifier CategoryId	{ get { return (ItemCategoryIdentifier)Category; } }
	}
}
