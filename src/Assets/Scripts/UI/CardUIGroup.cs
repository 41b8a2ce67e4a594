using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
	/// <summary>
	/// An UI group that shows cards as a swipe
	/// </summary>
	public class CardUIGroup : AvatarMonoBehaviour
	{
		[SerializeField]
		private Animator[]	_uiGroups;

		[SerializeField]
		private float		_cardTransitionTime = 0.2f;

		[SerializeField]
		private int			_defaultGroup;

		private int			_previousGroup;
		private int			_currentGroup;
		private float		_groupSwitchTimer;

		#region public methods
		private void OnEnable()
		{
			Setup();
		}

		/// <summary>
		/// Initializes the UI
		/// </summary>
		public void Setup()
		{
			if (_uiGroups.Length < 1)
			{
				Debug.LogError("CardUIGroup with less than two UI groups specified.");
				enabled = false;
				return;
			}

			_previousGroup = -1;
			_currentGroup = _defaultGroup;

			for (var i = 0; i < _uiGroups.Length; ++i)
			{
				AnimatorUtils.SetBool(_uiGroups[i], "IsActive", i == _currentGroup);
			}
		}

		// Update is called once per frame
		private void Update()
		{
			if (_groupSwitchTimer > _cardTransitionTime)
			{
				// Still showing out tweens
				_groupSwitchTimer -= Time.deltaTime;
				if (_groupSwitchTimer <= _cardTransitionTime)
				{
					// Show next card
					AnimatorUtils.SetBool(_uiGroups[_currentGroup], "IsActive", true);
				}
			}
			else
			{
				// Done showing out tweens
				_groupSwitchTimer -= Time.deltaTime;
			}
		}

		/// <summary>
		/// Shows a specific card from index
		/// </summary>
		public void ShowGroup(int groupId)
		{
			_previousGroup = _currentGroup;
			_currentGroup = groupId;

			_groupSwitchTimer = _cardTransitionTime * 2f;
			AnimatorUtils.SetBool(_uiGroups[_previousGroup], "IsActive", false);
		}

		/// <summary>
		/// Shows the next card in list
		/// </summary>
		public void ShowNextGroup()
		{
			ShowGroup((_currentGroup + 1) % _uiGroups.Length);
		}
		#endregion public methods
	}
}
