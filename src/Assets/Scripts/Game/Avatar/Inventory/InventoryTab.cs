/*
 * Exposes a tab's toggle and onboarding clickable object to other code, and sets its header label
 * through UIUtils.SetText.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro; 
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
	public class InventoryTab : MonoBehaviour
	{
		[SerializeField]
		private Toggle _toggle = null;
		[SerializeField]
		private OnboardingClickableObject _clickableObject = null;
		[SerializeField]
		private TextMeshProUGUI _headerLabel = null;
		public Toggle Toggle { get { return _toggle; } }
		public OnboardingClickableObject ClickableObject { get { return _clickableObject; } }
		public void SetHeader (string header)
		{
			UIUtils.SetText (_headerLabel, header);
		}
	}
}
