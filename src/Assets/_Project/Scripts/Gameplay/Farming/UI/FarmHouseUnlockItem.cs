/*
 * A production option that always reports drag-and-drop as blocked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public class FarmHouseUnlockItem : ProductionOptionItem
	{
		public override bool BlockDragAndDrop => true;
	}
}
