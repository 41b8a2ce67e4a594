/*
 * Shows a "coming soon" panel on a single client for a placeholder building. The server targets
 * one connection, and that client opens the panel through its panel manager and fills it with the
 * passed name and icon path.
 */
using DraroZo.Avatar.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Represents a empty building configuration as available on the server side.
	/// Used for "coming soon" assets.
	/// </summary>
	public class ComingSoonBuilding : BaseBuilding
	{
		#region Logging
		private static readonly LanroraLogger _logger = new LanroraLogger(typeof(ComingSoonBuilding));
		#endregion
		
		#region Overrides
		protected override void HandleAdditionalInitialization(bool isNewBuilding)
		{
		}
		#endregion

		#region RPCs
		[TargetRpc]
		private void TargetShowComingSoonPanel(NetworkConnection connection, string name, string iconPath)
		{
			if (_panelManager == null)
			{
				_logger.Error("Unable to Show Coming Soon Panel, no access to Panel Manager");
				return;
			}

			// The cast gives null when the panel manager returns nothing or a panel of another
			// type, and the method then returns without logging.
			var panel = _panelManager.ShowPanel(PanelViewIdentifier.COMING_SOON, false, false, true) as ComingSoonPanel;

			if (panel == null)
			{
				return;
			}

			panel.SetBuildingInfo(name, iconPath);

		}
		#endregion
	}
}
