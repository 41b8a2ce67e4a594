/*
 * A selectable customization cell that shows an icon and reports its data to a callback when
 * pressed. It shows a selection marker when its id matches the current one.
 */
using System;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public class CustomizationItem : MonoBehaviour
	{
		[SerializeField]
		private Image _customizationIcon = null;
		[SerializeField]
		private Button _customizationButton = null;

		[SerializeField]
		private GameObject _selectionIndicator = null;

		private CustomizationData _customizationData;

		public bool Setup(CustomizationData customizationData, Action<CustomizationData> selectCustomizationCallback)
		{
			// Stored before the null check, so a null setup also stops this cell from matching any
			// id in ToggleSelectionIndicator.
			_customizationData = customizationData;

			// Cleared first, so a reused cell never keeps a callback bound to earlier data.
			_customizationButton.RemoveAllActions();

			if (customizationData == null)
			{
				return false;
			}

			_customizationIcon.SetSprite(customizationData.CustomizationIcon);

			if (selectCustomizationCallback != null)
			{
				_customizationButton.AddAction(() => { selectCustomizationCallback(customizationData); });
			}

			return true;
		}

		public void ToggleSelectionIndicator(int currentCustomizationId)
		{
			// A cell without data never shows as selected.
			_selectionIndicator.SetGameObjectActive(_customizationData != null && _customizationData.CustomizationId == currentCustomizationId);
		}
	}
}
