/*
 * Builds one instance of each configured building panel and popup under this object, then shows
 * the panel whose entry matches a building's id, type and current state flags. Init must run
 * first: it hides scene copies, replaces the serialized prefab list with the new instances, fills
 * the popup lookup and subscribes to building state changes and world taps. The panel, its
 * building and the open popup are tracked together, so closing a panel also closes its popup.
 * State-change events reopen the panel for the current building, so the entry can follow the
 * building's new state.
 */
using DraroZo.Avatar.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
	public class BuildingUIManager : AvatarMonoBehaviour
	{
		/// <summary>
		/// One configured panel entry; BuildingStateId is a flag set, and the entry applies when
		/// any of its flags is set in the building's current state.
		/// </summary>
		[Serializable]
		private class BuildingUIData
		{
			public int BuildingId;

			[EnumFlags]
			public BuildingStateIdentifier BuildingStateId;

			public BaseBuildingUI BuildingUI;

			public BuildingTypeIdentifier RequiredBuildingType;
		}

		[Serializable]
		private class BuildingPopupData
		{
			public BuildingPopupIdentifier Id;

			public BaseBuildingPopup PopupPrefab;
		}

		private enum BuildingTypeIdentifier
		{
			NONE = 0,
			PRODUCTION = 1,
			CAN_MINE = 2,
			CAN_INVENTORY = 3,
			BROKEN_BUILDING = 4,
			ANIMAL_FARM = 5
		}

		private static readonly LanroraLogger _logger = new LanroraLogger(typeof(BuildingUIManager));

		/// <summary>
		/// Maps a required-type identifier to the class it stands for; NONE has no entry, so
		/// TryGetValue fails for it.
		/// </summary>
		private static readonly Dictionary<BuildingTypeIdentifier, Type> _buildingTypeLookup = new Dictionary<BuildingTypeIdentifier, Type>
		{
			{
				BuildingTypeIdentifier.PRODUCTION,
				typeof(ProductionBuilding)
			},
			{
				BuildingTypeIdentifier.CAN_MINE,
				typeof(CanMineBuilding)
			},
			{
				BuildingTypeIdentifier.CAN_INVENTORY,
				typeof(CanInventoryBuilding)
			},
			{
				BuildingTypeIdentifier.BROKEN_BUILDING,
				typeof(BrokenBuilding)
			},
			{
				BuildingTypeIdentifier.ANIMAL_FARM,
				typeof(AnimalFarmBuilding)
			}
		};

		private Dictionary<BuildingPopupIdentifier, BaseBuildingPopup> _popupLookup;

		[SerializeField]
		private List<BuildingUIData> _buildingUIData = new List<BuildingUIData>();

		[SerializeField]
		private List<BuildingPopupData> _popupData = new List<BuildingPopupData>();

		private BuildingUIData _activeBuildingUI;

		private BaseBuilding _currentBuilding;

		private BaseBuildingPopup _currentPopup;

		public BaseBuildingUI ActiveBuildingUIObject
		{
			get
			{
				if (_activeBuildingUI == null)
				{
					return null;
				}
				return _activeBuildingUI.BuildingUI;
			}
		}

		public BuildingIdentifier CurrentBuildingId
		{
			get
			{
				if (_currentBuilding == null)
				{
					return BuildingIdentifier.NONE;
				}
				return (BuildingIdentifier)_currentBuilding.BuildingId;
			}
		}

		public BuildingPopupIdentifier CurrentPopupId { get; private set; }

		/// <summary>
		/// Order matters: ShowBuildingUI and ShowBuildingPopup use the instances created here, and
		/// events are only handled after the lookups exist.
		/// </summary>
		public void Init()
		{
			DisableExistingUIItems();
			InstantiateUIItems();
			InstantiatePopups();
			BaseBuilding.BuildingStateChanged += OnBuildingStateChanged;
			InputController.WorldTapped += OnWorldTapped;
		}

		/// <summary>
		/// Unsubscribes from the static events so they stop calling this destroyed manager.
		/// </summary>
		private void OnDestroy()
		{
			BaseBuilding.BuildingStateChanged -= OnBuildingStateChanged;
			InputController.WorldTapped -= OnWorldTapped;
		}

		/// <summary>
		/// Only closes the popup; the building panel stays open.
		/// </summary>
		private void OnWorldTapped(RaycastHit hit, WorldInputModeIdentifier inputMode)
		{
			if (inputMode == WorldInputModeIdentifier.CHARACTER_CONTROL)
			{
				CloseCurrentPopup();
			}
		}

		public void ShowBuildingUI(BaseBuilding building)
		{
			if (building == null)
			{
				_logger.Error("Unable to Show Building UI with a null building, me thinks you've done goofed");
				return;
			}
			if (building.StateData == null)
			{
				_logger.ErrorFormat("Unable to Show Building UI for Building {0} (UID {1}), no State info available", building.BuildingId, building.UniqueId);
				return;
			}
			// Predicates are tried in order, and the first with any match wins. The first matches
			// by building id and ignores RequiredBuildingType. The second needs the exact runtime
			// class and the third accepts subclasses. The last is the fallback for untyped
			// entries. For example, entry flags A|B against current state B give (A|B)&B = B >
			// NONE, which is a match.
			BuildingUIData buildingUIData = GetData((BuildingUIData data) => data.BuildingId == building.BuildingId && (data.BuildingStateId & building.StateData.CurrentState) > BuildingStateIdentifier.NONE, (BuildingUIData data) => data.RequiredBuildingType != 0 && _buildingTypeLookup.TryGetValue(data.RequiredBuildingType, out var exactType) && exactType == building.GetType() && (data.BuildingStateId & building.StateData.CurrentState) > BuildingStateIdentifier.NONE, (BuildingUIData data) => data.RequiredBuildingType != 0 && _buildingTypeLookup.TryGetValue(data.RequiredBuildingType, out var baseType) && baseType.IsAssignableFrom(building.GetType()) && (data.BuildingStateId & building.StateData.CurrentState) > BuildingStateIdentifier.NONE, (BuildingUIData data) => data.RequiredBuildingType == BuildingTypeIdentifier.NONE && (data.BuildingStateId & building.StateData.CurrentState) > BuildingStateIdentifier.NONE);
			if (_activeBuildingUI != null)
			{
				// Same entry for the same building: it is already open, so it is not reopened.
				if (_activeBuildingUI == buildingUIData && _currentBuilding == building)
				{
					return;
				}
				_activeBuildingUI.BuildingUI.Close();
				_activeBuildingUI = null;
			}
			CloseCurrentPopup();
			_activeBuildingUI = buildingUIData;
			// With no matching entry, nothing opens and _currentBuilding keeps its previous value.
			if (_activeBuildingUI != null)
			{
				_currentBuilding = building;
				_activeBuildingUI.BuildingUI.Open(building);
			}
		}

		/// <summary>
		/// Returns the first entry matching the earliest predicate that matches anything, or null
		/// when none do. Because List.Find is used, list order decides ties within a predicate.
		/// </summary>
		private BuildingUIData GetData(params Predicate<BuildingUIData>[] predicates)
		{
			if (predicates == null || predicates.Length == 0)
			{
				return null;
			}
			BuildingUIData buildingUIData = null;
			for (int i = 0; i < predicates.Length; i++)
			{
				buildingUIData = _buildingUIData.Find(predicates[i]);
				if (buildingUIData != null)
				{
					return buildingUIData;
				}
			}
			return null;
		}

		/// <summary>
		/// With the default arguments, the panel closes only when no building is tracked. A caller
		/// passing a building closes it only if that building is the one shown.
		/// </summary>
		public void CloseCurrentUI(BaseBuilding building = null, bool ignoreBuildingCheck = false)
		{
			if (_activeBuildingUI != null && (ignoreBuildingCheck || _currentBuilding == null || _currentBuilding == building))
			{
				CloseCurrentPopup();
				_activeBuildingUI.BuildingUI.Close();
				_activeBuildingUI = null;
				_currentBuilding = null;
			}
		}

		public void CloseCurrentPopup()
		{
			if (_currentPopup != null)
			{
				_currentPopup.Close();
				_currentPopup = null;
				CurrentPopupId = BuildingPopupIdentifier.NONE;
			}
		}

		/// <summary>
		/// Reopening the popup that is already shown does nothing unless ignoreCurrentPopupCheck is
		/// set. The popup receives CloseCurrentPopup as its close callback, so closing it from
		/// inside also clears the tracked id.
		/// </summary>
		public void ShowBuildingPopup(BuildingPopupIdentifier popupId, PopupArgs args, bool ignoreCurrentPopupCheck = false)
		{
			if (_popupLookup == null || !_popupLookup.TryGetValue(popupId, out var popup))
			{
				_logger.ErrorFormat("No Popup found with ID {0}", popupId);
				return;
			}
			if (_currentPopup == popup && !ignoreCurrentPopupCheck)
			{
				return;
			}
			if (_currentPopup != null)
			{
				_currentPopup.Close();
			}
			// _panelManager is not declared here; other popups are closed through it only when it
			// is set.
			if (_panelManager != null)
			{
				_panelManager.CloseAllPopups();
			}
			_currentPopup = popup;
			CurrentPopupId = popupId;
			popup.ShowPopup(CloseCurrentPopup, args);
		}

		/// <summary>
		/// Hides every building panel and popup already in the scene, so only the instances made in
		/// Init are shown.
		/// </summary>
		private void DisableExistingUIItems()
		{
			BaseBuildingUI[] array = UnityEngine.Object.FindObjectsOfType<BaseBuildingUI>();
			foreach (BaseBuildingUI buildingUI in array)
			{
				GameObjectUtils.SetGameObjectActive(buildingUI, activeState: false);
			}
			BaseBuildingPopup[] array2 = UnityEngine.Object.FindObjectsOfType<BaseBuildingPopup>();
			foreach (BaseBuildingPopup popup in array2)
			{
				GameObjectUtils.SetGameObjectActive(popup, activeState: false);
			}
		}

		private void InstantiateUIItems()
		{
			List<BuildingUIData> list = new List<BuildingUIData>();
			for (int i = 0; i < _buildingUIData.Count; i++)
			{
				if (_buildingUIData[i].BuildingUI == null)
				{
					_logger.ErrorFormat("Null Building UI prefab found from data (StateId {0})", _buildingUIData[i].BuildingStateId);
					continue;
				}
				// An earlier entry counts as a duplicate when the building id and required type
				// match and its flags contain all of this entry's flags. For example, a kept A|B
				// blocks a later A, but a kept A does not block a later A|B, because (A & (A|B)) =
				// A differs from A|B.
				BuildingUIData buildingUIData = list.Find((BuildingUIData data) => data.BuildingId == _buildingUIData[i].BuildingId && (data.BuildingStateId & _buildingUIData[i].BuildingStateId) == _buildingUIData[i].BuildingStateId && data.RequiredBuildingType == _buildingUIData[i].RequiredBuildingType);
				if (buildingUIData != null)
				{
					_logger.ErrorFormat("Duplicated Building UI Data found for Building {0} and State {1}", _buildingUIData[i].BuildingId, _buildingUIData[i].BuildingStateId);
					continue;
				}
				BaseBuildingUI baseBuildingUI = UnityEngine.Object.Instantiate(_buildingUIData[i].BuildingUI);
				list.Add(new BuildingUIData
				{
					BuildingId = _buildingUIData[i].BuildingId,
					BuildingStateId = _buildingUIData[i].BuildingStateId,
					BuildingUI = baseBuildingUI,
					RequiredBuildingType = _buildingUIData[i].RequiredBuildingType
				});
				GameObjectUtils.SetParent(baseBuildingUI, base.transform, worldPositionStays: false);
				GameObjectUtils.SetGameObjectActive(baseBuildingUI, activeState: false);
			}
			// From here on the list holds scene instances rather than prefabs, and entries that
			// were skipped are gone.
			_buildingUIData = list;
		}

		private void InstantiatePopups()
		{
			_popupLookup = new Dictionary<BuildingPopupIdentifier, BaseBuildingPopup>();
			for (int i = 0; i < _popupData.Count; i++)
			{
				if (_popupData[i] == null)
				{
					continue;
				}
				// The first valid entry for an id wins. An entry with a null prefab registers
				// nothing, so a later entry with the same id can still register.
				if (_popupLookup.ContainsKey(_popupData[i].Id))
				{
					_logger.ErrorFormat("Duplicate Building Popup found with ID {0}, ignoring", _popupData[i].Id);
					continue;
				}
				if (_popupData[i].PopupPrefab == null)
				{
					_logger.ErrorFormat("Null Popup Prefab for ID {0}", _popupData[i].Id);
					continue;
				}
				BaseBuildingPopup baseBuildingPopup = UnityEngine.Object.Instantiate(_popupData[i].PopupPrefab);
				if (!(baseBuildingPopup == null))
				{
					GameObjectUtils.SetGameObjectActive(baseBuildingPopup, activeState: false);
					GameObjectUtils.SetParent(baseBuildingPopup, base.transform, worldPositionStays: false);
					_popupLookup[_popupData[i].Id] = baseBuildingPopup;
				}
			}
		}

		/// <summary>
		/// Re-runs the entry selection for the shown building, so a panel suited to the new state
		/// replaces the old one. COLLECTABLES_AVAILABLE is excluded and leaves the current panel in
		/// place.
		/// </summary>
		private void OnBuildingStateChanged(long uniqueId, BuildingStateIdentifier newState, float stateDuration, TimeSpan timeElapsed)
		{
			if (_currentBuilding != null && uniqueId == _currentBuilding.UniqueId && newState != BuildingStateIdentifier.COLLECTABLES_AVAILABLE)
			{
				ShowBuildingUI(_currentBuilding);
			}
		}
	}
}
