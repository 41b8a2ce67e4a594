using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

/// <summary>
/// FleaMarket slot panel for friends visiting their friends town and encountering an empty slot 
/// </summary>
namespace DraroZo.Avatar
{
	public class FleaMarketEmptySlotFriendPanel : FleaMarketPanel
	{
		[SerializeField] private Button _socialInteractionButton;
		[SerializeField] private TextMeshProUGUI _socialInteractionButtonLabel;
		[SerializeField] private Button _pingButton;
	}
}
