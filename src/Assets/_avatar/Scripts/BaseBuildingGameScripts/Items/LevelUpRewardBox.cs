/*
 * Runs a level-up reward box item through its life. Setup binds its RewardBoxStateData, fills the
 * rewards from the player level config once, and starts the appear animation. Interacting is
 * allowed only with OWN permission. The owner's interaction grants each reward to player data,
 * opens the level-up reward panel and removes the box from the level instance service. The state
 * flags ItemsPopulated, ItemsClaimed and Spawned keep repeated setup, claims and animations from
 * running twice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class LevelUpRewardBox : BaseItem
    {
        private Coroutine _startCoroutine;

        /// <summary>
        /// Casts the base item's state data. It is null when that data is not a RewardBoxStateData.
        /// </summary>
        public RewardBoxStateData RewardBoxStateData
        {
            get
            {
                return _itemStateData as RewardBoxStateData;
            }
        }

        /// <summary>
        /// Override setup in order to wait for the reward box data and populate its rewards.
        /// </summary>
        /// <param name="itemStateData">Item data.</param>
        protected override void Setup(ItemStateData itemStateData) {
      // Setup runs as a coroutine so it can wait frames for the config before filling rewards.
      StartCoroutine(Setup(itemStateData as RewardBoxStateData));
    }

    protected IEnumerator Setup(RewardBoxStateData rewardBoxStateData) {
      while (rewardBoxStateData == null) {
        yield return new WaitForEndOfFrame();
      }

      Debug.Log("RewardBox started initializing for level " + rewardBoxStateData.PlayerLevel);

      base.Setup(rewardBoxStateData);

      // base.Setup decides what _itemStateData holds, and if it is not reward box data the rest is
      // skipped.
      if (RewardBoxStateData == null) {
        yield break;
      }

      // Rewards are added only for a positive level and only once, because ItemsPopulated is set
      // afterwards. A second Setup on the same data therefore adds no duplicates.
      if (RewardBoxStateData.PlayerLevel > 0 && !RewardBoxStateData.ItemsPopulated) {
        while (_config == null) {
          yield return new WaitForEndOfFrame();
        }

        foreach (ItemTuple itemTuple in _config.GetPlayerLevelData(RewardBoxStateData.PlayerLevel).LevelUpRewards) {
          AddReward(itemTuple);
        }

        RewardBoxStateData.ItemsPopulated = true;
      }

      // With animateCamera false no input is blocked and the camera is not panned. The box appears
      // after one second and is marked Spawned. The handle is kept for ResetAnimator.
      this._startCoroutine = StartCoroutine(SpawnAndAnimateBox(false));
    }

        /// <summary>
        /// Gets a ItemStateData object extracted from the base type.
        /// </summary>
        /// <returns>Item data.</returns>
        protected override ItemStateData GetStateData() {
            if(_levelInstanceService != null) {
                Debug.LogFormat("LevelUpRewardBox -- Getting State Data for Client with UID {0}", _uniqueId );
          return _levelInstanceService.GetLevelRewardBox(_uniqueId);
            } else {
                Debug.LogError("LevelUpRewardBox -- Unable to Access LIS");
                return null;
            }
        }

        /// <summary>
        /// Add a reward to the box.
        /// </summary>
        /// <param name="itemData">Item.</param>
        public void AddReward(ItemTuple itemData) {
            RewardBoxStateData.Rewards.Add(itemData);
        }

    /// <summary>
    /// Returns if interacting with this object will require the character to move.
    /// </summary>
    public override bool RequireMovement
    {
      get { return false; }
    }

    /// <summary>
    /// Interact with this collider.
    /// </summary>
    /// <param name="permissions">Permissions.</param>
    /// <param name="sender">Sender.</param>
    public override void Interact(PermissionsType permissions, NetworkIdentity sender)
    {
      ClaimBox(permissions, sender);

      base.Interact(permissions, sender);
    }

        protected override bool InteractingAllowed(PermissionsType permissions) {
            return permissions == PermissionsType.OWN;
        }

        /// <summary>
        /// Hook to add behaviour before interacting is effectively handled.
        /// </summary>
        /// <param name="permissions">Permissions.</param>
        protected override void HandleTargetHandleInteract( PermissionsType permissions )
        {
            base.HandleTargetHandleInteract( permissions );

            // ItemsClaimed is set before the items are granted, so a repeated interaction on the
            // same data grants nothing more. Only the OWN permission grants items.
            if( permissions == PermissionsType.OWN && !RewardBoxStateData.ItemsClaimed ) {
                // Ack client-side reply
                RewardBoxStateData.ItemsClaimed = true;

                foreach( ItemTuple itemTuple in RewardBoxStateData.Rewards ) {
                    _playerDataService.AddItem( itemTuple.Id, itemTuple.Value );
                }
            }

            // The panel is shown whatever the permission. Its callback returns to the previous
            // panel.
            LevelUpRewardScreenPanel levelupRewardPanel = _panelManager.ShowPanel( PanelViewIdentifier.LEVEL_UP_REWARD_PANEL, false, true, true ) as LevelUpRewardScreenPanel;

      if (levelupRewardPanel != null)
      {

        string rewardsText = "Level " + RewardBoxStateData.PlayerLevel;

         levelupRewardPanel.ShowRewardBox( this, rewardsText, _panelManager.ShowPreviousPanel);
      }

            // The box is removed from the level instance service even when the panel could not be
            // shown.
            _levelInstanceService.RemoveLevelRewardBox( _uniqueId );
        }

    public void ClaimBox(PermissionsType permissions, NetworkIdentity sender)
    {
    }

    //
    // ACCESS/LOGIC METHODS
    //

    public List<ItemTuple> GetLevelupRewards()
    {
      return RewardBoxStateData.Rewards;
    }

    public int GetBoxLevel()
    {
        return RewardBoxStateData.PlayerLevel;
    }

    public string GetBoxPrefabPath()
    {
        return RewardBoxStateData.RTBoxPrefabPath;
    }

    public IEnumerator SpawnAndAnimateBox(bool animateCamera=true)
    {
      // A missing input controller makes the box count as already spawned. This skips both
      // branches that block and unblock input.
      if(_inputController == null)
      {
        Debug.LogError("UIFXManager -- InputController is null");
        RewardBoxStateData.Spawned = true;
      }

      // A first spawn with camera animation blocks world input, pans to the first home building,
      // waits 1 s, plays Appear, then waits 2 s before unblocking, about 3 s in total.
      if (!RewardBoxStateData.Spawned && animateCamera)
      {
        //block input while playing animation
        _inputController.BlockWorldInput(this);

        Transform homebase = BaseBuilding.GetFirstBuildingOfType<HomeBuilding>(BuildingIdentifier.HOME).BuildingObject.transform;
        _cameraManager.PanCameraTowardsPoint(homebase.position);
      }

      yield return new WaitForSeconds(1f);

      if(_animator == null)
      {
        _animator = GetComponent<Animator>();
      }
      _animator.SetBool("Appear", true);

      if (!RewardBoxStateData.Spawned && animateCamera)
      {
        //wait for animation frame then release input
        yield return new WaitForSeconds(2f);

        _inputController.UnblockWorldInput(this);
      }

      RewardBoxStateData.Spawned = true;
    }

    /// <summary>
    /// Calls StopCoroutine on the handle stored when Setup started the spawn animation. Spawned is
    /// cleared so the next SpawnAndAnimateBox runs the first-spawn branches again. Update(0)
    /// applies the Appear and Reset changes at once.
    /// </summary>
    public void ResetAnimator()
    {
      StopCoroutine(this._startCoroutine);
      RewardBoxStateData.Spawned = false;
      AnimatorUtils.SetBool(_animator, "Appear", false);
      AnimatorUtils.SetTrigger(_animator, "Reset");
      _animator.Update(0);
    }
  }
}
