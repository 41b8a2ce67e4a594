/*
 * Flies an icon from one position to another over 0.5 s along a curved path, driving position,
 * alpha and scale from curves. It then raises DestinationReached and deactivates itself. Setup
 * must run first; it sets the sprite, the endpoints and the timer, and activates the object.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	using DraroZo.Avatar.Utils;

	public partial class ItemTranslator : MonoBehaviour
	{
		[SerializeField]
		private Image           _image = null;
		[SerializeField]
		private AnimationCurve  _movementCurve = null;
		[SerializeField]
		private AnimationCurve  _alphaCurve = null;
		[SerializeField]
		private AnimationCurve  _sizeCurve = null;
		[SerializeField]
		private AnimationCurve  _flyPathOffsetCurve = null;

		private const float TRANSLATION_TIME            = 0.5f;
		private float       _timer                      = 0f;
		private Vector2     _translateFrom;
		private Vector2     _translateTo;
		private Vector2     _delta;
		private Vector2     _rhDelta;

		public delegate void DestinationReachedEvent();
		public event DestinationReachedEvent DestinationReached;

		public void Setup(string iconPath, Vector2 startPos, Vector2 endPos)
		{
			UIUtils.SetSprite(_image, iconPath);
			
			_translateFrom  = startPos;
			_translateTo    = endPos;			
			_timer          = TRANSLATION_TIME;
			CalculateDeltaAndRH();

			GameObjectUtils.SetGameObjectActive(gameObject, true);
			transform.position = startPos;
		}

		private void CalculateDeltaAndRH()
		{
			_delta = _translateTo - _translateFrom;
			// This is the straight-line delta turned 90° counterclockwise, e.g. (10, 0) becomes
			// (0, 10). Scaled by the offset curve, it bows the path sideways in proportion to the
			// trip length.
			_rhDelta = new Vector2(-_delta.y, _delta.x);
		}

		private void Update()
		{
			if (_timer > 0)
			{
				_timer -= UnityEngine.Time.deltaTime;
				if (_timer <= 0)
				{
					// The finishing frame doesn't move the icon, so it rests where the previous
					// frame's curve values put it; listeners run before it is deactivated.
					_timer = 0;
					if (DestinationReached != null)
						DestinationReached();
					GameObjectUtils.SetGameObjectActive(gameObject, false);
				}
				else
				{
					// Progress runs from 0 to 1: with 0.125 s left, (0.5 − 0.125) / 0.5 = 0.75.
					float remapPercentage = Mathf.Clamp01((TRANSLATION_TIME - _timer) / TRANSLATION_TIME);
					if (_movementCurve != null)
						transform.position = _translateFrom + _delta * _movementCurve.Evaluate(remapPercentage) + _rhDelta * _flyPathOffsetCurve.Evaluate(remapPercentage);
					if (_image != null && _alphaCurve != null)
						_image.color = new Color(_image.color.r, _image.color.g, _image.color.b, _alphaCurve.Evaluate(remapPercentage));
					if (_sizeCurve != null)
						transform.localScale = Vector3.one * _sizeCurve.Evaluate(remapPercentage);
				}
			}
		}
	}
}
