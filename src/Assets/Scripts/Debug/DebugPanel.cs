/*
 * Builds an in-game debug panel. Setup connects each button to a command, fills the item and
 * onboarding quest dropdowns from the game configuration, and writes build and player details into
 * labels. A dropdown reports only an option index, so each fill step also builds a dictionary from
 * index to configuration Id, and later callbacks and commands use it to reach the player data
 * service. Most commands change player data, onboarding progress or the level instance. Two of
 * them run as coroutines that poll until a condition holds, then send the player to the home
 * instance. The debug HUD switch is stored in PlayerPrefs under "DebugHUD" and read again on every
 * Setup.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class DebugPanel : BasePanel
    {
        /// <summary>
        /// Setup hides this. UpdateConfiguration shows it just before asking the client
        /// configuration service for an update.
        /// </summary>
        [SerializeField]
        private GameObject _downloadIndicator = default;

        [Header("Display labels")]
        [SerializeField]
        private TextMeshProUGUI _buildVersionLabel = default;

        [SerializeField]
        private TextMeshProUGUI _bundleIdLabel = default;

        [SerializeField]
        private TextMeshProUGUI _usernameLabel = default;

        [SerializeField]
        private TextMeshProUGUI _lanroraTagLabel = default;

        [SerializeField]
        private TextMeshProUGUI _configVersionLabel = default;

        [Header("Inventory editor")]
        [SerializeField]
        private Dropdown _itemSelectDropdown = default;

        [SerializeField]
        private InputField _itemAmountInput = default;

        [SerializeField]
        private Button _setItemAmountButton = default;

        [SerializeField]
        private Button _emptyInventoryButton = default;

        [SerializeField]
        private Button _defaultLiveInventoryButton = default;

        [SerializeField]
        private Button _testersInventoryButton = default;

        [Header("Skip To Level")]
        [SerializeField]
        private InputField _targetPlayerLevelInput = default;

        [SerializeField]
        private Button _skipToLevelButton = default;

        [Header("Skip To Onboarding Quest")]
        [SerializeField]
        private Dropdown _onboardingQuestDropdown = default;

        [SerializeField]
        private Button _skipToOnboardingQuestButton = default;

        [Header("Quests")]
        [SerializeField]
        private Dropdown _questDropdown = default;

        [SerializeField]
        private Button _forceStartQuestButton = default;

        [Header("Misc. Buttons")]
        [SerializeField]
        private Button _skipTutorialButton = default;

        [SerializeField]
        private Button _resetDataButton = default;

        [SerializeField]
        private Button _updateConfigurationButton = default;

        [SerializeField]
        private Button _toggleDebugHUDButton = default;

        [SerializeField]
        private TextMeshProUGUI _toggleDebugHUDButtonLabel = default;

        [SerializeField]
        private Button _backButton = default;

        /// <summary>
        /// Maps an item dropdown option index to that item's config Id. It is filled in the same
        /// order as the options, so items [Id 7, Id 12] give {0: 7, 1: 12}. It stays unset if
        /// SetupInventoryEditor returns early.
        /// </summary>
        private Dictionary<int, int> _itemsLookup = default;

        private Dictionary<int, int> _questIdLookup = default;

        /// <summary>
        /// Maps an onboarding dropdown option index to the quest Id. OnOnboardingQuestValueChanged
        /// reads it to bind the skip button.
        /// </summary>
        private Dictionary<int, int> _onboardingQuestIdLookup = default;


        public override void Setup()
        {
            SetupMiscButtons();
            SetupInventoryEditor();
            SetupSkipLevel();
            SetupOnboardingQuestDropdown();
            SetupQuestDropdown();
            UpdatePlayerDataDisplayer();
            // Only a stored 1 counts as enabled. A missing key reads as 0, so the label starts as
            // disabled.
            SetupDebugHUDButton(PlayerPrefs.GetInt("DebugHUD", 0) == 1);

            // The download indicator starts hidden on every Setup, including one that follows an
            // earlier configuration update.
            GameObjectUtils.SetGameObjectActive(_downloadIndicator, false);
            base.Setup();
        }


        private void SetupMiscButtons()
        {
            UIUtils.RemoveAllActions(_skipTutorialButton);
            UIUtils.AddAction(_skipTutorialButton, SkipTutorial);

            UIUtils.RemoveAllActions(_resetDataButton);
            // The reset coroutine also clears this button's actions, so one press starts it only
            // once until the next Setup.
            UIUtils.AddAction(_resetDataButton, () => { ResetData(); StartCoroutine(ResetDataRoutine()); });

            UIUtils.RemoveAllActions(_updateConfigurationButton);
            UIUtils.AddAction(_updateConfigurationButton, UpdateConfiguration);

            UIUtils.RemoveAllActions(_backButton);
            UIUtils.AddAction(_backButton, OnBackButtonPressed);

            UIUtils.RemoveAllActions(_toggleDebugHUDButton);
            UIUtils.AddAction(_toggleDebugHUDButton, ToggleFPSDisplay);
        }


        private void SetupInventoryEditor()
        {   
            // If config or any of the three required widgets is missing, the lookup is not built
            // and none of the inventory buttons are bound.
            if (_config == null)
                return;

            if (_itemSelectDropdown == null || _itemAmountInput == null || _setItemAmountButton == null)
                return;

            _itemSelectDropdown.ClearOptions();
            List<ItemConfigData> items = _config.GetAllItems();
            // A new dictionary is built on each call because Dictionary.Add throws on a duplicate
            // key, and a repeated Setup adds index 0 again.
            _itemsLookup = new Dictionary<int, int>();
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            Dropdown.OptionData option;

            for (int i = 0; i < items.Count; i++)
            {
                option = new Dropdown.OptionData(items[i].Name);
                options.Add(option);
                // Keys are option indices, not item Ids, so two entries can map to the same Id
                // without a clash.
                _itemsLookup.Add(i, items[i].Id); 
            }

            _itemSelectDropdown.AddOptions(options);
            // RemoveAllListeners comes before AddListener so a repeated Setup does not fire
            // OnItemSelectValueChanged twice per change.
            _itemSelectDropdown.onValueChanged.RemoveAllListeners();
            _itemSelectDropdown.onValueChanged.AddListener(OnItemSelectValueChanged);

            // This shows the count for the first option. It needs at least one item, because with
            // none the lookup has no key 0 and the indexer throws.
            UpdateItemAmountField(0);

            UIUtils.RemoveAllActions(_setItemAmountButton);
            UIUtils.AddAction(_setItemAmountButton, SetItemAmount);

            UIUtils.RemoveAllActions(_emptyInventoryButton);
            UIUtils.AddAction(_emptyInventoryButton, SetInventoryToEmpty);

            UIUtils.RemoveAllActions(_defaultLiveInventoryButton);
            UIUtils.AddAction(_defaultLiveInventoryButton, SetInventoryToDefault);

            UIUtils.RemoveAllActions(_testersInventoryButton);
            UIUtils.AddAction(_testersInventoryButton, SetInventoryToLotsOfStuff);
        }


        private void SetupSkipLevel()
        {
            UIUtils.RemoveAllActions(_skipToLevelButton);
            UIUtils.AddAction(_skipToLevelButton, SkipToLevel);
        }


        private void SetupOnboardingQuestDropdown()
        {
            // The skip button is cleared before the guard checks, so an early return leaves it
            // with no action rather than an old binding.
            UIUtils.RemoveAllActions(_skipToOnboardingQuestButton);

            if (_config == null)
            {
                Debug.LogError("No Config available");
                return;
            }

            if (_playerDataService == null)
            {
                Debug.LogError("No PDS available");
                return;
            }

            if (_onboardingQuestDropdown == null)
            {
                Debug.LogError("No Onboarding Quest Dropdown has been assigned");
                return;
            }

            _onboardingQuestIdLookup = new Dictionary<int, int>();
            _onboardingQuestDropdown.ClearOptions();

            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            Dropdown.OptionData option;

            //Get All the info we need
            List<OnboardingQuestConfigData> quests = _config.GetAllOnboardingQuests();

            // selectedIndex ends at the last index whose quest reports complete, and stays 0 if
            // none do. For example, completed indices 0, 1 and 3 give 3.
            int selectedIndex = 0;
            for(int i=0; i<quests.Count; i++)
            {
                //Populate all the options
                option = new Dropdown.OptionData(string.Format("{0}: {1}", quests[i].Id, quests[i].Name));
                options.Add(option);
                _onboardingQuestIdLookup.Add(i, quests[i].Id);

                //Find the current completed quest (or at least will go to the last one if everything is not complete)
                if (_playerDataService.IsOnboardingQuestComplete((OnboardingQuestIdentifier)quests[i].Id))
                {
                    selectedIndex = i;
                }
            }

            //Set the options
            _onboardingQuestDropdown.AddOptions(options);
            // Listeners are removed before value is set. Unity raises onValueChanged when value
            // changes, so the button is bound only once, by the direct call.
            _onboardingQuestDropdown.onValueChanged.RemoveAllListeners();

            //Add listeners
            OnOnboardingQuestValueChanged(selectedIndex);
            // The listener is added after this, so later user picks rebind the skip button.
            _onboardingQuestDropdown.value = selectedIndex;
            _onboardingQuestDropdown.onValueChanged.AddListener(OnOnboardingQuestValueChanged);

        }


        private void SetupQuestDropdown()
        {

        }


        private void UpdatePlayerDataDisplayer()
        {
            // If either service is missing, every label keeps whatever text it already had.
            if (_playerDataService == null || _config == null)
                return;

            UIUtils.SetText(_buildVersionLabel, string.Format("Build version: {0}", GameConfig.Version));
            UIUtils.SetText(_bundleIdLabel, string.Format("Bundle ID: {0}", GameConfig.BundleId));

            // An empty or null name gets a fixed fallback text instead of a blank "Username: ".
            if (string.IsNullOrEmpty(_playerDataService.PlayerName))
            {
                UIUtils.SetText(_usernameLabel, "Username: Empty. I guess you're skipping the tutorial.");
            }
            else
            {
                UIUtils.SetText(_usernameLabel, string.Format("Username: {0}", _playerDataService.PlayerName));
            }

            if (string.IsNullOrEmpty(_playerDataService.LanroraTag))
            {
                UIUtils.SetText(_lanroraTagLabel, "LanroraTag: Unavailable");
            }
            else
            {
                UIUtils.SetText(_lanroraTagLabel, string.Format("LanroraTag: {0}", _playerDataService.LanroraTag));
            }

            UIUtils.SetText(_configVersionLabel, string.Format("Config Version: {0}", _config.ConfigVersion));
        }


        /// <summary>
        /// Turns an option index into an item Id through _itemsLookup, so the lookup must already
        /// hold that index. The count goes into the input field only when the field is assigned.
        /// </summary>
        private void UpdateItemAmountField(int optionIndex)
        {
            if (_playerDataService == null)
                return;

            int amount = _playerDataService.GetItemCount(_itemsLookup[optionIndex]);

            if (_itemAmountInput != null)
            {
                _itemAmountInput.text = amount.ToString();
            }
        }





        #region COMMANDS

        /// <summary>
        /// Converts the typed absolute amount into a change for AddItem. Text that is not an
        /// integer leaves the inventory alone.
        /// </summary>
        private void SetItemAmount()
        {
            if (_playerDataService == null)
                return;

            if (_itemSelectDropdown == null || _itemAmountInput == null)
                return;

            int amount;

            if (!int.TryParse(_itemAmountInput.text, out amount))
                return;

            // The change is target minus current. With 30 held, typing 100 gives AddItem(id, 70)
            // and typing 10 gives AddItem(id, -20).
            _playerDataService.AddItem(_itemsLookup[_itemSelectDropdown.value], amount - _playerDataService.GetItemCount(_itemsLookup[_itemSelectDropdown.value]), true);
            UpdateItemAmountField(_itemSelectDropdown.value);
        }


        private void SetInventoryToEmpty()
        {
            if (_playerDataService == null)
                return;

            // ToList takes a snapshot of the inventory keys before any counts change. Each item
            // then gets its negated current count, for example -45 for 45 held, which brings it to
            // zero.
            List<int> items = _playerDataService.GetInventory().Keys.ToList<int>();

            for (int i=0; i<items.Count; i++)
            {
                _playerDataService.AddItem(items[i], -_playerDataService.GetItemCount(items[i]), true);
            }

            UpdateItemAmountField(_itemSelectDropdown.value);
        }


        private void SetInventoryToDefault()
        {
            if (_playerDataService == null)
                return;

            UpdateItemAmountField(_itemSelectDropdown.value);
        }


        /// <summary>
        /// Passes fixed amounts to AddItem, the same call SetItemAmount uses with a difference, so
        /// pressing the button again repeats the grant.
        /// </summary>
        private void SetInventoryToLotsOfStuff()
        {
            if (_playerDataService == null || _config == null)
                return;

            List<ItemConfigData> items = _config.GetAllItems();

            for (int i=0; i<items.Count; i++)
            {
                int amount;

                // The switch picks the amount from the ItemId enum, while AddItem below is keyed
                // by the integer Id. Coins get 50000; gems, wood and stone get 5000; every other
                // item gets 1000.
                switch (items[i].ItemId)
                {
                    case ItemIdentifier.COINS:
                        amount = 50000;
                        break;
                    case ItemIdentifier.GEMS:
                        amount = 5000;
                        break;
                    case ItemIdentifier.WOOD:
                        amount = 5000;
                        break;
                    case ItemIdentifier.STONE:
                        amount = 5000;
                        break;
                    default:
                        amount = 1000;
                        break;
                }

                _playerDataService.AddItem(items[i].Id, amount, true);
            }

            UpdateItemAmountField(_itemSelectDropdown.value);
        }


        /// <summary>
        /// Needs all three services, because the coroutine uses player data, config and level
        /// instance. The button's actions are cleared so the routine cannot start twice before the
        /// next Setup.
        /// </summary>
        private void SkipTutorial()
        {
            if (_playerDataService == null || _config == null || _levelInstanceService == null)
                return;

            UIUtils.RemoveAllActions(_skipTutorialButton);
            StartCoroutine(SkipTutorialRoutine());
        }


        private void SkipToLevel()
        {
            int level;
            if (_targetPlayerLevelInput != null && _playerDataService != null && int.TryParse(_targetPlayerLevelInput.text, out level))
            {
                // Only moves the player forward. At level 5, typing 3 or 5 does nothing and typing
                // 8 skips. The default panel is shown before SkipToLevel runs.
                if (level > _playerDataService.PlayerLevel)
                {
                    if (_panelManager != null)
                    {
                        _panelManager.ShowDefaultPanel(true, true);
                    }

                    _playerDataService.SkipToLevel(level);
                }
            }
        }


        /// <summary>
        /// After the onboarding skip, every minion in the list taken from the level instance
        /// service is removed by UniqueId, then the home instance is loaded. Without a level
        /// instance service, only the onboarding skip happens.
        /// </summary>
        private void SkipToOnboardingQuest(int id)
        {
            if (_onboardingManager != null)
            {
                _onboardingManager.SkipToOnboardingQuest(id);

                if (_levelInstanceService != null)
                {
                    List<MinionStateData> minions = _levelInstanceService.GetAllMinions();

                    foreach (MinionStateData minion in minions)
                    {
                        _levelInstanceService.RemoveMinion(minion.UniqueId);
                    }

                    _levelInstanceService.ChangeToHomeInstance();
                }
            }
        }


        private void UpdateConfiguration()
        {
            // Only the client game configuration service can update, so any other config object
            // logs an error and the indicator stays hidden.
            var cgs = _config as DraroZo.Services.Client.ClientGameConfigurationService;
            if (cgs == null)
            {
                Debug.LogError("DebugPanel -- Unable to Update Config from Cloud, no access to CGS");
                return;
            }

            GameObjectUtils.SetGameObjectActive(_downloadIndicator, true);
            cgs.UpdateConfiguration();
        }


        #endregion // COMMANDS





        #region CALLBACKS

        private void OnBackButtonPressed()
        {
            if (_panelManager != null)
            {
                if (_panelManager != null)
                {
                    _panelManager.ShowDefaultPanel(true, true);
                }
            }
        }


        private void OnItemSelectValueChanged(int optionIndex)
        {
            UpdateItemAmountField(optionIndex);
        }


        private void OnOnboardingQuestValueChanged(int optionIndex)
        {
            UIUtils.RemoveAllActions(_skipToOnboardingQuestButton);

            // The quest Id, not the index, is captured in a local. The button keeps skipping to
            // the quest picked at the time of this change.
            int questId = _onboardingQuestIdLookup[optionIndex];
            UIUtils.AddAction(_skipToOnboardingQuestButton, () => { SkipToOnboardingQuest(questId); });
        }


        private void OnQuestValueChanged(int optionIndex)
        {
            UIUtils.RemoveAllActions(_forceStartQuestButton);

            int selectedId = _questIdLookup[optionIndex];
        }


        private void ToggleFPSDisplay()
        {
            // Flips the stored flag and writes it back. The panel manager toggle and the label
            // update follow, and the label tracks the stored value even when there is no panel
            // manager.
            bool showDisplay = PlayerPrefs.GetInt("DebugHUD", 0) == 1;
            showDisplay = !showDisplay;
            PlayerPrefs.SetInt("DebugHUD", showDisplay ? 1 : 0);

            if (_panelManager != null)
            {
                _panelManager.ToggleDebugHUD();
            }

            SetupDebugHUDButton(showDisplay);
        }


        private void SetupDebugHUDButton(bool showDisplay)
        {
            UIUtils.SetText(_toggleDebugHUDButtonLabel, showDisplay ? "Debug HUD Enabled" : "Debug HUD Disabled");
        }


        #endregion // CALLBACKS





        /// <summary>
        /// Gives the player a random name, marks every onboarding quest complete in config order,
        /// then polls until each one reports complete before loading the home instance.
        /// </summary>
        private IEnumerator SkipTutorialRoutine()
        {
            // randomize the players name
            _playerDataService.ChangePlayername(_playerDataService.GetRandomName(true));

            // get a reference to the onboarding quests
            List<OnboardingQuestConfigData> onboardingQuests = _config.GetAllOnboardingQuests();

            // complete all the onboarding quests, in order
            foreach (OnboardingQuestConfigData quest in onboardingQuests)
            {
                _playerDataService.CompleteOnboardingQuest(quest.Id);
            }

            // wait for them to all complete - they should all be done after the completion of the last one
            bool onboardingQuestsComplete = false;
            while (!onboardingQuestsComplete)
            {
                // Yields at least one frame before the first check.
                yield return null;

                onboardingQuestsComplete = true;
                foreach (OnboardingQuestConfigData quest in onboardingQuests)
                {
                    // if they're not then keep going
                    if (!_playerDataService.IsOnboardingQuestComplete((OnboardingQuestIdentifier)quest.Id))
                    {
                        // Finding one incomplete quest waits an extra 0.1 s and restarts the full
                        // scan. The loop has no limit, so the home change happens only once all
                        // quests report complete.
                        onboardingQuestsComplete = false;
                        yield return new WaitForSeconds(0.1f);
                        break;
                    }
                }
            }

            // leave the town
            _levelInstanceService.ChangeToHomeInstance();
        }


        private IEnumerator ResetDataRoutine()
        {
            UIUtils.RemoveAllActions(_resetDataButton);

            // With no multiplayer service this does not wait. Otherwise it rechecks every 0.1 s
            // until the session is no longer active.
            while (_multiplayerService != null && _multiplayerService.SessionActive)
            {
                yield return new WaitForSeconds(0.1f);
            }

            _levelInstanceService.ChangeToHomeInstance();
        }
    }
}
