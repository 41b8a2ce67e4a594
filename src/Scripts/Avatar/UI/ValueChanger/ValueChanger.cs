/*
 * Animates a number label from its previous value to a new one over half a second while scaling
 * the icon by a curve. ChangeValue starts the animation and Update advances it each frame.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
	public class ValueChanger : IconWithText
	{
		[SerializeField]
		private AnimationCurve _iconSizeCurve;

		private const float VALUE_CHANGE_TIME = 0.5f;

		private float _valueChangeTimer;

		private Vector2 _valueIconSize;

		private int _currentValue;

		private int _oldValue;

		private void Awake()
		{
			if (_icon != null)
			{
				_valueIconSize = _icon.rectTransform.sizeDelta;
			}
			else
			{
				_valueIconSize = Vector2.one;
			}
			// Starting at -1 means the first change to any other value counts up from -1.
			_currentValue = -1;
		}

		public void ChangeValue(int newValue)
		{
			if (_currentValue != newValue)
			{
				_oldValue = _currentValue;
				// A change during an animation restarts from the previous target, not from the
				// number shown.
				_currentValue = newValue;
				_valueChangeTimer = 0.5f;
			}
		}

		private void Update()
		{
			if (_valueChangeTimer > 0f)
			{
				_valueChangeTimer -= Time.deltaTime;
				float progress = (0.5f - _valueChangeTimer) / 0.5f;
				if (_icon != null && _iconSizeCurve != null)
				{
					_icon.rectTransform.sizeDelta = _valueIconSize * _iconSizeCurve.Evaluate(progress);
				}
				// Truncated linear interpolation: from 10 to 20 at progress 0.5 this shows 15.
				int displayedValue = (int)((float)(_currentValue - _oldValue) * progress) + _oldValue;
				if (_label != null)
				{
					UIUtils.SetText(_label, displayedValue.ToString());
				}
				// On the frame the timer drops below zero, progress passes 1, so the exact value
				// and base icon size are set and the timer is held at zero.
				if (_valueChangeTimer < 0f)
				{
					if (_label != null && _icon != null)
					{
						UIUtils.SetText(_label, _currentValue.ToString());
						_icon.rectTransform.sizeDelta = _valueIconSize;
					}
					_valueChangeTimer = 0f;
				}
			}
		}
	}
}
