/*
 * Turns a market stall in the common area into data for clients. On initialization it looks up the
 * stall by the TARGET_ID in its state data, then copies the name into a synced field and the sold
 * items into a list. On interaction it opens the market stall panel with that data. A failed
 * lookup logs an error and leaves the name unset and the list empty, so the panel is then set up
 * with no items.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Represents a market stall configuration in the common area as available on the server side
	/// </summary>
	public class CommonAreaMarketBuilding : BaseBuilding
	{
		#region Private Variables
		[SyncVar]
		private string _buildingName;

		private ItemSyncList _soldItemData = new ItemSyncList();
		#endregion

		#region Overrides
		protected override void HandleAdditionalInitialization(bool isNewBuilding)
		{
			if(_config == null || _config.CommonAreaConfig == null)
			{
				Debug.LogError("CommonAreaMarketBuilding -- Unable to access Common Area Config");
				return;
			}

			long buildingId;

			if(_stateData == null || !_stateData.GetStateInfo(StateInfoIdentifier.TARGET_ID, out buildingId))
			{
				Debug.LogError("CommonAreaMarketBuilding -- No Building ID defined");
				return;
			}

			// The stored id is a long and is narrowed to int for the config lookup.
			MarketBuildingTuple marketBuildingData = _config.CommonAreaConfig.GetMarketBuildingData((int)buildingId);

			if(marketBuildingData == null)
			{
				Debug.LogError(string.Format("CommonAreaMarketBuilding -- No market building data available with ID {0}", (int)buildingId));
				return;
			}

			_buildingName = marketBuildingData.Name;

			//Go through each item and add item structure to the synced list
			foreach(var item in marketBuildingData.SoldItems)
			{
				_soldItemData.Add(item);
			}
		}

		/// <summary>
		/// Ignores both permissions and showBuildingUI. It does nothing without a panel manager, or
		/// when the shown panel is not a MarketStallPanel.
		/// </summary>
		protected override void HandleTargetHandleInteraction(PermissionsType permissions, bool showBuildingUI)
		{
			if(_panelManager == null)
			{
				return;
			}

			var panel = _panelManager.ShowPanel(PanelViewIdentifier.MARKET_STALL_PANEL, false) as MarketStallPanel;

			if(panel != null)
			{
				panel.SetupItems(_soldItemData, _buildingName, transform);
			}
		}
		#endregion
	}
}
