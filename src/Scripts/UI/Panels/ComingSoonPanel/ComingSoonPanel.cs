/*
 * Shows the name and icon of a building that is not yet available; callers fill it in through
 * SetBuildingInfo.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
	public class ComingSoonPanel : BasePanel
	{
		[SerializeField]
		private TextMeshProUGUI _buildingNameLabel;

		[SerializeField]
		private Image _buildingIcon;

		public void SetBuildingInfo(string buildingName, string buildingIconPath)
		{
			UIUtils.SetText(_buildingNameLabel, buildingName);
			_buildingIcon.SetSprite(buildingIconPath);
		}
	}
}
