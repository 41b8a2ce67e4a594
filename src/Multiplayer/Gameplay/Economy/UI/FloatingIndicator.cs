/*
 * Shows a rising "+amount" label, with an optional icon, over a world position, fading and scaling
 * it by curves until its lifetime ends, then destroys it. The Init overloads chain from icon to
 * amount to the base overload. The base finds the camera tagged "RenderCamera" and sets
 * _initialized, and Update does nothing until then. A failed base Init destroys the object, so the
 * outer overloads stop early.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public partial class FloatingIndicator : MonoBehaviour 
	{
		[SerializeField]
		private float           _lifetime                   = 2f;
		[SerializeField]
		private float           _floatSpeed                 = 2f;
		[SerializeField]
		private AnimationCurve  _alphaCurve;
		[SerializeField]
		private AnimationCurve  _sizeCurve;
		[SerializeField]
		private Transform       _elementParent;
		[SerializeField]
		private string          _amountTextFormat           = "+{0}";
		[SerializeField]
		private TextMeshProUGUI _amountLabel;
		[SerializeField]
		private Image           _itemIcon;
		
		/// <summary>
		/// Overwritten by Init, and ignored before that because Update waits for _initialized.
		/// </summary>
		private float           _lifeTimer                  = 1f;
		private RectTransform   _rectTransform;
		private float           _inverseLifetime;
		private Camera          _renderCam;
		private bool            _initialized;
		private Vector3         _initialSize;
		private Vector3         _sourceWorldPos;

		private void Update()
		{
			if (!_initialized)
				return;

			if (_lifeTimer < 0)
			{
				Destroy(gameObject);
			}
			else
			{
				// Fraction of life used: with a lifetime of 2 and 1.5 left, 0.5 × 0.5 = 0.25.
				float lifetimePercentage    = Mathf.Clamp01((_lifetime - _lifeTimer) * _inverseLifetime);
				UIUtils.SetAlpha(_amountLabel, _alphaCurve.Evaluate(lifetimePercentage));
				UIUtils.SetAlpha(_itemIcon, _alphaCurve.Evaluate(lifetimePercentage));
				_elementParent.localScale = _initialSize * _sizeCurve.Evaluate(lifetimePercentage);
				// Snapping back to the world point's screen position each frame keeps the label
				// attached as the camera moves; the rise is then added on top, so speed 2 after
				// 0.5 s lifts it by 1 unit.
				_rectTransform.position = _renderCam.WorldToScreenPoint(_sourceWorldPos);
				_rectTransform.anchoredPosition += Vector2.up * _floatSpeed * (_lifetime - _lifeTimer);
				_lifeTimer -= Time.deltaTime;
			}
		}

		public void Init(Vector3 sourceWorldPos)
		{
			_sourceWorldPos             = sourceWorldPos;
			if (_elementParent == null)
			{
				Debug.LogError("Element Parent not referenced in Floating Indicator.");
				Destroy(gameObject);
				return;
			}
			_rectTransform              = transform as RectTransform;
			_lifeTimer                  = _lifetime;
			_inverseLifetime            = 1f / _lifetime;
			
			_initialSize                = _elementParent.localScale;
			// Starts at zero size and appears only through the size curve, which treats the scale
			// found here as full size.
			_elementParent.localScale   = Vector3.zero;
			GameObjectUtils.SetGameObjectActive(_elementParent, true);

			GameObject renderCamObj     = GameObject.FindWithTag("RenderCamera");
			if (renderCamObj == null)
			{
				Destroy(gameObject);
				return;
			}
			_renderCam                  = renderCamObj.GetComponent<Camera>();
			if (_renderCam == null)
			{
				Destroy(gameObject);
				return;
			}
			_initialized                = true;
		}

		public void Init(Vector3 sourceWorldPos, int amount, string itemIconPath)
		{
			Init(sourceWorldPos, amount);
			if (!_initialized)
				return; 
			UIUtils.SetSprite(_itemIcon, itemIconPath);
		}

		public void Init(Vector3 sourceWorldPos, int amount)
		{
			Init(sourceWorldPos);
			if (!_initialized)
				return;
			UIUtils.SetText(_amountLabel, string.Format(_amountTextFormat, amount));
		}
	}
}
