/*
 * Keeps the shared top panel showing the player's coins, gems, name, level, avatar icon and
 * experience bar. Start hooks one handler per kind of change onto PlayerDataService's static
 * events. When the inherited _playerDataService is set, Start then calls those same handlers with
 * the current values, so the panel is filled before any event fires. OnDestroy removes the same
 * handlers, and avatar and experience lookups go through the inherited _config.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Avatar;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
	/// <summary>
	/// This "View" is a custom solution for the shared user interface space between all game modes
	/// When the game introduces new screens/functionality, we'd like the average player to see
	///  the following:
	///  - the names and icons for coin amount, gem amount, player progression/level
	///  - the player's avatar icon
	/// </summary>
	public class TopPanelView : AvatarMonoBehaviour 
	{
		/// <summary>
		/// References below are assigned in the Inspector; the coin and gem changers may be left
		/// empty because OnInventoryChanged checks them for null.
		/// </summary>
		[SerializeField]
		private ValueChanger _coinsValueChanger = null;

		[SerializeField]
		private ValueChanger _gemsValueChanger = null;

		[SerializeField] 
		private TextMeshProUGUI _playerNameLabel = null;

		[SerializeField] 
		private TextMeshProUGUI _playerLevelLabel = null;

		[SerializeField] 
		private Image _playerAvatarIcon = null;

		[SerializeField]
		private TextMeshProUGUI _happinessLevelLabel = null; 

		[SerializeField]
		private Animator _happinesStarAnimator = null;

		[SerializeField]
		private Image _experienceBar = null;

		[SerializeField, Range(0f, 1f)]
		private float _fullBarValue = 0.9f;

		private void Start()
		{
			PlayerDataService.InventoryChanged += OnInventoryChanged;
			PlayerDataService.PlayerNameUpdated += OnPlayerNameUpdated;
			PlayerDataService.PlayerLevelUpdated += OnPlayerLevelUpdated;
			PlayerDataService.AvatarUpdated += OnAvatarUpdated;
			PlayerDataService.ExperienceGained += OnExperienceGained;

			// The events are static, so subscribing needs no instance, but reading the initial
			// values does; without one the panel waits for the first event.
			if (_playerDataService != null)
			{
				OnInventoryChanged((int)ItemIdentifier.COINS, _playerDataService.GetItemCount(ItemIdentifier.COINS));
				OnInventoryChanged((int)ItemIdentifier.GEMS, _playerDataService.GetItemCount(ItemIdentifier.GEMS));
				OnPlayerNameUpdated(new PlayerNameUpdateResultTuple { PlayerName = _playerDataService.PlayerName });
				OnPlayerLevelUpdated(_playerDataService.Profile);
				OnAvatarUpdated(_playerDataService.Profile);
			    // Passing the current experience and level as both previous and current values
			    // makes the handler draw the bar for the present state.
			    OnExperienceGained(_playerDataService.CurrentExperience, _playerDataService.CurrentExperience,
			        _playerDataService.PlayerLevel, _playerDataService.PlayerLevel);
			}
		}

		private void OnDestroy()
		{
			// Static events keep references to their handlers, so skipping these removals would
			// keep calling into this destroyed view.
			PlayerDataService.InventoryChanged -= OnInventoryChanged;
			PlayerDataService.PlayerNameUpdated -= OnPlayerNameUpdated;
			PlayerDataService.PlayerLevelUpdated -= OnPlayerLevelUpdated;
			PlayerDataService.AvatarUpdated -= OnAvatarUpdated;
			PlayerDataService.ExperienceGained -= OnExperienceGained;
		}

		private void OnInventoryChanged(int itemId, int currentAmount)
		{
			// Only coins and gems are shown; any other item id falls through the switch and is
			// ignored.
			switch ((ItemIdentifier)itemId)
			{
				case ItemIdentifier.COINS:
					if (_coinsValueChanger != null)
					{
						_coinsValueChanger.ChangeValue(currentAmount);
					}
					break;

				case ItemIdentifier.GEMS:
					if (_gemsValueChanger != null)
					{
						_gemsValueChanger.ChangeValue(currentAmount);
					}
					break;
			}
		}

		private void OnPlayerNameUpdated(PlayerNameUpdateResultTuple result)
		{
            UIUtils.SetText(_playerNameLabel, result.PlayerName);
		}

		private void OnPlayerLevelUpdated(PlayerProfile profile)
		{
            UIUtils.SetText(_playerLevelLabel, profile.PlayerLevel.ToString());
		}
		
		private void OnAvatarUpdated(PlayerProfile profile)
		{
		    if (_config == null) { return; }

			AvatarTuple tuple = _config.GetPlayerAvatarData(profile.AvatarId);
			if (tuple == null) 
			{ 
				return; 
			}

			UIUtils.SetSprite(_playerAvatarIcon, tuple.SmallAvatarIconPath);
		}
		
	    private void OnExperienceGained(int previousXp, int currentXp, int previousLevel, int currentLevel)
		{
            if (_config == null)
            {
                Debug.LogError("TopPanelView -- Unable to access GCS");
                return;
            }

		    // The current level's cumulative total is the baseline and the next level's
		    // requirement is the span, e.g. cumulative 100, required 50, xp 125 gives 25/50 = 0.5,
		    // clamped, then scaled to 0.45.
		    PlayerLevelConfigData prevLevelData = _config.GetPlayerLevelData(currentLevel);
		    PlayerLevelConfigData levelData = _config.GetPlayerLevelData(currentLevel + 1);

		    if (prevLevelData == null || levelData == null)
		    {
		        // If either level has no data the bar is drawn at 1.0, past the 0.9 cap used
		        // below.
		        UIUtils.SetFill(_experienceBar, 1.0f);
                return;
		    }

            currentXp -= prevLevelData.CumulativeExperience;
		    float normalized = Mathf.Clamp01((float) currentXp/(float) levelData.RequiredExperience);
            normalized = MathUtils.TransposeRange(normalized, 0f, 1f, 0f, 0.9f);

            UIUtils.SetFill(_experienceBar, normalized);
		}
	}
}
