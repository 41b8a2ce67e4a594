/*
 * Sets up the landing view for a placed statue, wiring a collect button and a customize button to
 * that statue. Collecting returns the statue item to the player's inventory, along with any worn
 * hat and mask whose id is non-zero. It then removes the placed statue by its unique id and
 * returns to the default panel. Customizing opens the decoration panel for the same statue.
 */
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Services.Client;
using DraroZo.Avatar.Utils;
using TMPro;


namespace DraroZo.Avatar
{
	public class StatueLandingPanel : BasePanel 
	{
		[SerializeField]
		private TextMeshProUGUI				        	_decorationLabel;

		[SerializeField]
		private Button			                	    _collectButton;

		[SerializeField]
		private Button			                	    _customizeButton;

		public void ShowStatueInfo(StatueItem statue)
		{
			// Cleared before the null checks so an invalid statue leaves both buttons without
			// actions rather than bound to a previous statue.
			UIUtils.RemoveAllActions(_collectButton);
			UIUtils.RemoveAllActions(_customizeButton);

			if (statue == null || statue.ConfigData == null || statue.ItemStateData == null)
			{
				return;
			}

			UIUtils.SetText(_decorationLabel, statue.ConfigData.Description);
			UIUtils.AddAction(_collectButton, () => CollectStatue(statue));
			UIUtils.AddAction(_customizeButton, () => ShowCustomizationPanel(statue));
		}

		private void ShowCustomizationPanel(StatueItem statue)
		{
			if (_panelManager == null)
			{
				return;
			}

			StatueDecorationPanel customizationPanel = _panelManager.ShowPanel(PanelViewIdentifier.DECORATE_STATUE, false, true, true) as StatueDecorationPanel;
			if (customizationPanel != null)
			{
				customizationPanel.ShowStatueInfo(statue);
			}
		}

		private void CollectStatue(StatueItem statue)
		{
			if (_playerDataService == null || _panelManager == null)
			{
				return;
			}
			//Add back the hat
			if (statue.CurrentHatId != 0)
			{
				_playerDataService.AddItem(statue.CurrentHatId, 1, true);
			}

			//Add back the mask
			if (statue.CurrentMaskId != 0)
			{
				_playerDataService.AddItem(statue.CurrentMaskId, 1, true);
			}

			// add the statue
			_playerDataService.AddItem(statue.ConfigData.Id, 1, true);
			
			// remove the statue
			_levelInstanceService.RemoveStatue(statue.ItemStateData.UniqueId);
			
			_panelManager.ShowDefaultPanel(false, true);
		}
	}
}
