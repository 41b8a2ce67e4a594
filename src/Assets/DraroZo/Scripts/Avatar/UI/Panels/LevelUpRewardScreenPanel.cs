/*
 * Spawns a level-up reward box prefab and reveals its rewards one at a time, each time the
 * continue button is pressed. ShowRewardBox must be called first. It sets the header, caches the
 * reward list, spawns the box and links the button to Continue. If any of these steps fails, it
 * returns to the previous panel. Continue drives the box through its open, bounce and close
 * animator triggers, and ShowSingleReward fills the shared reward item. Setup resets the reveal
 * state, and Close destroys the spawned box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DraroZo.Avatar.UI
{
	public class LevelUpRewardScreenPanel : BasePanel
	{
		[SerializeField]
		private GameObject _headerGroup;

		[SerializeField]
		private TextMeshProUGUI _header;

		[SerializeField]
		private Button _continueButton;

		[SerializeField]
		[Header("Reward Box variables")]
		[Space]
		private GameObject _rewardBoxGroup;

		[SerializeField]
		private Transform _rewardBoxSpawnPoint;

		[SerializeField]
		[Header("Reward variables")]
		[Space()]
		private GameObject _rewardGroup;

		[SerializeField]
		private RewardItem _rewardItem;

		[SerializeField]
		private Animator _rewardAnimator;

		private Animator _rewardBoxAnimator;

		private GameObject _currentRewardBox;

		private Action _continueCallback;

		private bool _allowContinuation;

		private int _currentRewardIndex;

		private int _lastRewardIndex;

		private LevelUpRewardBox _currentBox;

		private List<ItemTuple> _rewardContent;

		private bool _boxOpened;

		[SerializeField]
		private float _continueButtonInactivityTime = 1f;

		public override void Setup()
		{
			base.Setup();

			// Resets the state so that a reused panel starts with a closed box at the first
			// reward.
			_currentRewardIndex = 0;
			_boxOpened = false;
		}

		public override void Close()
		{
			base.Close();

			// Destroys the box instance spawned by ShowRewardBox and clears the reference.
			Object.Destroy(_currentRewardBox);
			_currentRewardBox = null;
		}

		public void ShowRewardBox(LevelUpRewardBox rewardBox, Action continueCallback)
		{
			ShowRewardBox(rewardBox, string.Empty, continueCallback);
		}

		public void ShowRewardBox(LevelUpRewardBox rewardBox, string header, Action continueCallback)
		{
			if (_header != null)
			{
				UIUtils.SetText(_header, header);
			}

			if (_headerGroup != null)
			{
				// Hides the header group when the header is null or empty, as it is for the
				// two-argument overload.
				_headerGroup.SetGameObjectActive(!string.IsNullOrEmpty(header));
			}

			_rewardBoxGroup.SetGameObjectActive(true);
			_rewardGroup.SetGameObjectActive(false);

			_continueCallback = continueCallback;
			// Clears old handlers so that repeated calls do not stack Continue. The failure paths
			// return before Continue is added, which leaves the button with no action.
			_continueButton.RemoveAllActions();

			if (rewardBox == null)
			{
				Debug.LogError("LevelUpRewardScreenPanel -- Tried to Show Reward Box with null or empty contents");
				_panelManager.ShowPreviousPanel();
				return;
			}

			_currentBox = rewardBox;
			_rewardContent = new List<ItemTuple>();
			_rewardContent = rewardBox.GetLevelupRewards();

			if (_rewardContent == null || _rewardContent.Count == 0)
			{
				Debug.LogError("LevelUpRewardScreenPanel -- Tried to Show Reward Box with null or empty contents");
				_panelManager.ShowPreviousPanel();
				return;
			}

			

			// Cache the index to know which item before can start opening the reward box
			_lastRewardIndex = _rewardContent.Count - 1;

			_currentRewardBox = GameObjectUtils.InstantiateResource(rewardBox.GetBoxPrefabPath(), _rewardBoxSpawnPoint.position, _rewardBoxSpawnPoint.rotation);
			if (_currentRewardBox == null)
			{
				Debug.LogError(String.Format("LevelUpRewardScreenPanel -- Unable to spawn a LevelUp Reward Box"));
				_panelManager.ShowPreviousPanel();
				return;
			}
			// Parents the box under the spawn point, then forces its local scale to one.
			_currentRewardBox.SetParent(_rewardBoxSpawnPoint, true);
			_currentRewardBox.transform.localScale = Vector3.one;

			// This child animator receives the OpenBox, BounceBox and CloseBox triggers from
			// Continue.
			_rewardBoxAnimator = _currentRewardBox.GetComponentInChildren<Animator>();

			if (_rewardBoxAnimator == null)
			{
				Debug.LogError(String.Format("LevelUpRewardScreenPanel -- No Animator found from LevelUp Reward Box"));
				_panelManager.ShowPreviousPanel();
				return;
			}

			_continueButton.AddAction(Continue);
			
		}

		public void ShowSingleReward(ItemTuple reward)
		{
			_rewardGroup.SetGameObjectActive(true);
			Debug.LogWarning("Reward info dump for level " + _header + ": \n" + (_currentBox.ItemStateData as RewardBoxStateData).PlayerLevel + " " + reward.ItemId.ToString() + "x" + reward.Value);

			if (_rewardItem == null)
			{
				Debug.LogError("LevelUpRewardScreenPanel -- Single Reward Item reference is missing");
				_panelManager.ShowPreviousPanel();
				return;
			}

			// When the item cannot be set up, it is skipped by calling Continue straight away,
			// which advances to the next reward or finishes.
			if (!_rewardItem.Setup(reward.Id, reward.Value))
			{
				Continue();
				return;
			}

			if (_rewardAnimator != null)
			{
				_rewardAnimator.SetTrigger("ShowReward");
			}

			// Blocks presses for _continueButtonInactivityTime seconds, one second by default,
			// after each reward is shown.
			StartCoroutine(DelayContinueButton(_continueButtonInactivityTime));
		}

		private IEnumerator DelayContinueButton(float duration)
		{
			_continueButton.SetInteractable(false);
			yield return new WaitForSeconds(duration);
			_continueButton.SetInteractable(true);
		}

		private void Continue()
		{
			// With three rewards, _lastRewardIndex is 2. The first press opens the box and shows
			// index 0, the second and third presses bounce it and show indices 1 and 2, and the
			// fourth closes the box and runs the callback.
			if (_boxOpened && _currentRewardIndex >= _lastRewardIndex)
			{
				_rewardBoxAnimator.SetTrigger("CloseBox");
				_continueCallback();
				return;
			}

			if (_boxOpened)
			{
				_rewardBoxAnimator.SetTrigger("BounceBox");
				_currentRewardIndex++;
			}
			else
			{
				_rewardBoxAnimator.SetTrigger("OpenBox");
				_boxOpened = true;
			}

			ShowNewReward();
		}

		private void ShowNewReward()
		{
			// Continue advances the index only while it is below _lastRewardIndex, so it stays
			// within the list.
			ShowSingleReward(_rewardContent[_currentRewardIndex]);
		}
	}
}
