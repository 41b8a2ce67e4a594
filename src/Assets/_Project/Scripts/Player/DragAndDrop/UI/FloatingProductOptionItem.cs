/*
 * A draggable product option in a floating menu. It shows the item icon, locked or unavailable
 * overlays, and a tooltip that opens after the pointer is held down. Setup must run first: it
 * makes sure a CanvasGroup exists for ToggleIcon, registers the onboarding identifier, and resets
 * the press state. Pointer down starts a countdown that Update advances; pointer up closes the
 * tooltip only if it actually opened. Locked items also block drag-and-drop.
 */
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
	public class FloatingProductOptionItem : DragAndDroppableItem, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// Items missing from this table register nothing with the onboarding clickable object.
		/// </summary>
		private static readonly Dictionary<ItemIdentifier, OnboardingClickableObjectIdentifier> CLICKABLE_OBJECT_LOOKUP = new Dictionary<ItemIdentifier, OnboardingClickableObjectIdentifier>()
		{
			{ ItemIdentifier.HERBS,      OnboardingClickableObjectIdentifier.UI_SUPPLIER_PRODUCE_HERBS },
			{ ItemIdentifier.PLANKS,     OnboardingClickableObjectIdentifier.UI_SUPPLIER_PRODUCE_PLANKS },
			{ ItemIdentifier.SHOVEL,     OnboardingClickableObjectIdentifier.UI_SUPPLIER_PRODUCE_SHOVEL },
			{ ItemIdentifier.GRASS_TILE, OnboardingClickableObjectIdentifier.UI_SUPPLIER_PRODUCE_GRASS_TILE },
			{ ItemIdentifier.STONE,      OnboardingClickableObjectIdentifier.UI_SUPPLIER_PRODUCE_STONE },
			{ ItemIdentifier.WOOD,       OnboardingClickableObjectIdentifier.UI_SUPPLIER_PRODUCE_WOOD },
			{ ItemIdentifier.WATER,      OnboardingClickableObjectIdentifier.UI_SUPPLIER_PRODUCE_WATER },
			{ ItemIdentifier.NAILS,       OnboardingClickableObjectIdentifier.UI_SUPPLIER_PRODUCE_NAILS },
			{ ItemIdentifier.EGG,        OnboardingClickableObjectIdentifier.UI_FLOATING_CHICKEN_COOP_EGG },
		};

		[SerializeField]
		private Image _itemIcon = null;
		[SerializeField]
		private GameObject _unavailableGroup = null;
		[SerializeField]
		private GameObject _lockedGroup = null;

		[SerializeField]
		private OnboardingClickableObject _clickableObject = null;

		[SerializeField]
		private Color _lockedTint = new Color32(0xA7, 0xA7, 0xA7, 0xFF);
		[SerializeField]
		private float _tooltipOpeningDelay = 0.1f;

		/// <summary>
		/// Counts down from _tooltipOpeningDelay while the pointer is held; it is restarted on each
		/// pointer down.
		/// </summary>
		private float _tooltipOpeningTimer;
		private bool _pointerDown;

		private System.Action _openTooltipCallback;
		private System.Action _closeTooltipCallback;
		private bool _tooltipOpened;

		private bool _available;

		private CanvasGroup _canvasGroup;

		/// <summary>
		/// The open callback fires at most once per press, because _tooltipOpened stops the
		/// countdown until the next OnPointerDown. With a 0.1 s delay at 60 fps, it fires after
		/// about six frames.
		/// </summary>
		private void Update()
		{
			if (_pointerDown && !_tooltipOpened)
			{
				_tooltipOpeningTimer -= Time.deltaTime;
				if (_tooltipOpeningTimer <= 0)
				{
					_tooltipOpened = true;
					if (_openTooltipCallback != null)
					{
						_openTooltipCallback();
					}
				}
			}
		}

		public void Setup(ItemIdentifier itemId, string itemIconPath, bool unlocked, bool available, System.Action openTooltipCallback, System.Action closeTooltipCallback)
		{
			// Fetched or added lazily, so ToggleIcon, which Setup calls below, always has a
			// CanvasGroup to write to.
			if (_canvasGroup == null)
			{
				_canvasGroup = GetComponent<CanvasGroup>();
				if (_canvasGroup == null)
				{
					_canvasGroup = gameObject.AddComponent<CanvasGroup>();
				}
			}

			_itemIcon.SetSprite(itemIconPath);

			OnboardingClickableObjectIdentifier onboardingClickableObjectIdentifier;
			if (_clickableObject != null && CLICKABLE_OBJECT_LOOKUP.TryGetValue(itemId, out onboardingClickableObjectIdentifier))
			{
				_clickableObject.RegisterObject(onboardingClickableObjectIdentifier);
			}

			_openTooltipCallback = openTooltipCallback;
			_closeTooltipCallback = closeTooltipCallback;
			// Resets the press state so a reused item does not carry a half-finished or open
			// tooltip over from earlier use.
			_pointerDown = false;
			_tooltipOpened = false;
			// Must be set before UpdateUnlockedStatus, which reads it to decide the unavailable
			// overlay.
			_available = available;

			UpdateUnlockedStatus(unlocked);
			ToggleIcon(true);
		}

		public void UpdateUnlockedStatus(bool unlocked)
		{
			Color itemIconTint = unlocked ? Color.white : _lockedTint;
			_itemIcon.SetColor(itemIconTint);

			// The unavailable overlay shows only for unlocked items. A locked item shows just the
			// locked overlay, even if it is also unavailable.
			_unavailableGroup.SetGameObjectActive(!_available && unlocked);
			_lockedGroup.SetGameObjectActive(!unlocked);

			// Locked items cannot be dragged. Unavailable but unlocked items still can.
			BlockDragAndDrop = !unlocked;
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			_tooltipOpeningTimer = _tooltipOpeningDelay;
			_pointerDown = true;
			_tooltipOpened = false;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			_pointerDown = false;
			// A tap released before the delay ends never opened the tooltip, so no close callback
			// is sent.
			if (_tooltipOpened && _closeTooltipCallback != null)
			{
				_closeTooltipCallback();
			}
		}

		public void ToggleIcon(bool enabled)
		{
			// Hides the item by alpha alone: the object stays active.
			_canvasGroup.SetAlpha(enabled ? 1 : 0);
		}
	}
}
