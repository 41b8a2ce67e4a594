/*
 * Describes a production recipe: the required items, the produced item, the production time and
 * the experience source.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar
{
	public class ProductionConfigData : BaseConfigData
	{
		public float ProductionTime;
		public List<ItemTuple> RequiredItems;
		public ItemTuple ProducedItem;
		public int ExperienceSourceId;

		public override string InternalName						{ get { return string.Empty; } }	// Won't be referenced by anything

		/// <summary>
		/// Copy constructor. A null source leaves every field at its default, and RequiredItems
		/// ends up referring to the same list as the source.
		/// </summary>
		public ProductionConfigData(ProductionConfigData data)
		{
			if (data == null)
			{
				return;
			}

			ExperienceSourceId = data.ExperienceSourceId;
			Id = data.Id;
			ProducedItem = data.ProducedItem;
			ProductionTime = data.ProductionTime;
			RequiredItems = data.RequiredItems;
		}
	}
}
