/*
 * Makes a button non-interactable while a player town battle is running, but only in the player's
 * home instance. Start launches a coroutine that waits until no level is loading and the event
 * manager exists. The coroutine then subscribes to the battle began and ended events and sets the
 * button's first state from whether the battle event is already active. OnDestroy unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Services.Client;
using DraroZo.Avatar.Events;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
	public class ToggleByTownBattle : AvatarMonoBehaviour
	{
		[SerializeField]
		Button _button;

		void Start()
		{
			// Only act in our own town
            if(_levelInstanceService != null && _levelInstanceService.CurrentInstanceType == InstanceType.HOME)
			{
                StartCoroutine(WaitForSceneLoadRoutine());
			}
		}

		void OnDestroy()
		{
			// Removing a handler that was never added, as happens outside the home instance, has
			// no effect on a C# event.
			PlayerTownBattleEventHandler.PlayerTownBattleBegan -= OnPlayerTownBattleBegan;
			PlayerTownBattleEventHandler.PlayerTownBattleEnded -= OnPlayerTownBattleEnded;
		}
		
		void OnPlayerTownBattleBegan()
        {
			UIUtils.SetInteractable(_button, false);
        }

		void OnPlayerTownBattleEnded()
        {
			UIUtils.SetInteractable(_button, true);
        }
		
		IEnumerator WaitForSceneLoadRoutine()
        {
			yield return new WaitWhile(() => { return (
				(_sceneController != null && _sceneController.LoadingLevel) || 
				_eventManager == null); });

			PlayerTownBattleEventHandler.PlayerTownBattleBegan += OnPlayerTownBattleBegan;
			PlayerTownBattleEventHandler.PlayerTownBattleEnded += OnPlayerTownBattleEnded;

			UIUtils.SetInteractable(_button, !_eventManager.IsEventActive(AvatarEventType.PLAYER_TOWN_BATTLE));
		}
	}
}
