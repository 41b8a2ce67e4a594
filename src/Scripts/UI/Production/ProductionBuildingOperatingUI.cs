/*
 * Fills the in-progress view of a production building with the icon and amount of the product it
 * is making. For the eight produced items in the lookup, it also registers an onboarding clickable
 * object under the matching identifier. OnOpen runs the base checks first and rejects any building
 * that is not a production building before touching a widget.
 */
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
	public class ProductionBuildingOperatingUI : InProgressBuildingUI
	{
#region Constants
		private static readonly LanroraLogger _logger = new LanroraLogger(typeof(ProductionBuildingOperatingUI));

		/// <summary>
		/// Maps a produced item to the onboarding identifier registered for it; items not listed
		/// here leave the clickable object unregistered.
		/// </summary>
		private static readonly Dictionary<ItemIdentifier, OnboardingClickableObjectIdentifier> CLICKABLE_OBJECT_LOOKUP = new Dictionary<ItemIdentifier, OnboardingClickableObjectIdentifier>()
		{
			{ ItemIdentifier.HERBS, OnboardingClickableObjectIdentifier.UI_SUPPLIER_SPEEDUP_HERBS },
			{ ItemIdentifier.PLANKS, OnboardingClickableObjectIdentifier.UI_SUPPLIER_SPEEDUP_PLANKS },
			{ ItemIdentifier.SHOVEL, OnboardingClickableObjectIdentifier.UI_SUPPLIER_SPEEDUP_SHOVEL },
			{ ItemIdentifier.GRASS_TILE, OnboardingClickableObjectIdentifier.UI_SUPPLIER_SPEEDUP_GRASS_TILE },
			{ ItemIdentifier.STONE, OnboardingClickableObjectIdentifier.UI_SUPPLIER_SPEEDUP_STONE },
			{ ItemIdentifier.WOOD, OnboardingClickableObjectIdentifier.UI_SUPPLIER_SPEEDUP_WOOD },
			{ ItemIdentifier.WATER, OnboardingClickableObjectIdentifier.UI_SUPPLIER_SPEEDUP_WATER },
			{ ItemIdentifier.NAILS, OnboardingClickableObjectIdentifier.UI_SUPPLIER_SPEEDUP_NAILS },
		};
#endregion // Constants

#region Fields
		[SerializeField]
		private Image _producedItemIcon = null;

		[SerializeField]
		private TextMeshProUGUI _producedItemAmountLabel = null;

		[SerializeField]
		private OnboardingClickableObject _clickableObject = null;
#endregion // Fields

#region Base Building UI
		protected override bool OnOpen(BaseBuilding building)
		{
			if (!base.OnOpen(building))
			{
				return false;
			}

			ProductionBuilding productionBuilding = building as ProductionBuilding;
			if (productionBuilding == null)
			{
				_logger.ErrorFormat("Tried to open Production Building Operating UI for Building {0} (UID {1}) but it's not a Production Building", building.BuildingId, building.UniqueId);
				return false;
			}

			// Uses the building's current product data, so the view shows what is being produced
			// when this UI opens.
			UIUtils.SetSprite(_producedItemIcon, productionBuilding.CurrentProductData.ProducedItemIconPath);
			UIUtils.SetText(_producedItemAmountLabel, productionBuilding.CurrentProductData.ProducedItemAmount.ToString());

			if (_clickableObject != null)
			{
				OnboardingClickableObjectIdentifier clickableObject;
				if (CLICKABLE_OBJECT_LOOKUP.TryGetValue((ItemIdentifier)productionBuilding.CurrentProductData.ProducedItemId, out clickableObject))
				{
					_clickableObject.RegisterObject(clickableObject);
				}
			}

			return true;
		}
#endregion // Base Building UI
	}
}
