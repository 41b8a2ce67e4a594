/*
 * A floating drag indicator that shows an item sprite and follows the drag input in screen space.
 * It adds a fixed offset to the input position.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
	public partial class DragAndDropFloatingIndicator : AvatarMonoBehaviour
	{
		[SerializeField]
		protected Image _itemImage = null;
		[SerializeField]
		private Vector2 _inputPositionOffset;

		public void Setup(string iconPath)
		{
			_itemImage.SetSprite(iconPath);
		}

		public void SetSpriteColor(Color color)
		{
			_itemImage.SetColor(color);
		}

		public void UpdatePosition(DragAndDropInput input)
		{
			// The offset is authored in canvas units and converted to screen space through the
			// main canvas scaler before it is added, so it scales with the canvas.
			UpdatePosition(input.CurrentPosition + CoordUtils.CanvasToScreenSpace(_inputController.MainCanvasScaler, _inputPositionOffset));
		}

		public void UpdatePosition(Vector2 screenPosition)
		{
			transform.position = screenPosition;
		}
	}
}
