/*
 * A world-space confirmation popup whose buttons each report their own type to one shared
 * callback. Buttons can be shown or hidden by type, and Setup plays an enable animation when an
 * animator is assigned.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
	public class DragAndDropWorldConfirmationItem : AvatarMonoBehaviour
	{
		[SerializeField]
		private WorldConfirmationUIButton[] _buttons = null;

		[SerializeField]
		protected Animator _animator = null;
		public void Setup(System.Action<WorldConfirmationUIButtonIdentifier> buttonCallback)
		{
			// With a null callback, the buttons keep whatever actions they already had.
			if (buttonCallback != null)
			{
				foreach (var button in _buttons)
				{
					// Clearing first stops repeated Setup calls from stacking callbacks on the
					// same button.
					button.Button.RemoveAllActions();
					// C# gives each foreach iteration its own variable, so each lambda reports its
					// own button's Type.
					button.Button.AddAction(() => { buttonCallback(button.Type); });
				}
			}

			if (_animator != null)
			{
				_animator.SetTrigger("OnEnabled");
			}
		}

		public void SetButtonTypeActive(WorldConfirmationUIButtonIdentifier type, bool active)
		{
			foreach (WorldConfirmationUIButton button in _buttons)
			{
				// Every button with a matching type is toggled, so duplicates of one type change
				// together.
				if (button.Type == type)
				{
					button.Button.SetGameObjectActive(active);
				}
			}
		}

		public void UpdatePosition(Vector2 screenPosition)
		{
			transform.position = screenPosition;
		}
	}
}
