/*
 * Defines a quest-giving building that keeps a network-synced list of quest slots, relays each
 * change to listeners, and opens its quest panel for owners while it is idle. On clients,
 * SetupAsClient hooks the list callback: each sync first raises the per-slot event when the index
 * is inside the list, then the whole-list event. The panel is shown on interaction only for owners
 * and only while the building is idle, is closed when an upgrade starts, and is reopened when the
 * building returns to idle while it is still the interaction target.
 */
using DraroZo.Avatar.Data;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	public partial class QuestGiverBuilding : BaseBuilding
	{
		public delegate void QuestSlotUpdateHandler(QuestGiverBuilding questGiverBuilding, SyncedQuestSlot slot);
		public delegate void MultiQuestSlotUpdateHandler(QuestGiverBuilding questGiverBuilding, QuestSlotSyncList updatedList);

		public struct SyncedQuestSlot
		{
			public int SlotId;
			public SyncedQuest Quest;
			public bool QuestAvailable;
			
			public long CooldownRemainingTicks;
			/// <summary>
			/// Progress through the slot's cooldown, synced alongside the remaining ticks.
			/// </summary>
			public float CooldownProgress;
		}
		
		public class QuestSlotSyncList : SyncListStruct<SyncedQuestSlot> { }

		private static readonly LanroraLogger _logger = new LanroraLogger(typeof(QuestGiverBuilding));
		
		private const int BASE_FALLBACK_QUEST_SLOT_AMOUNT = 2;
		private const int FALLBACK_QUEST_SLOT_INCREMENT_PER_LEVEL = 1;
		private const int FALLBACK_QUEST_DISCARD_COOLDOWN_SEC = 900;
		
		private const int FIRST_SLOT_GIVER_ID = 500;

		
		private QuestSlotSyncList _questSlotList = new QuestSlotSyncList(); 
		public QuestSlotSyncList QuestSlotList => _questSlotList;
		
		public event QuestSlotUpdateHandler QuestSlotUpdated;
		public event MultiQuestSlotUpdateHandler QuestSlotListUpdated;
		
		protected override void SetupAsClient(bool localClientReady)
		{
			base.SetupAsClient(localClientReady);
			// Hooked only on clients; synced changes reach the events below through this callback.
			_questSlotList.Callback = OnQuestSlotListUpdated;
		}

		private void OnQuestSlotListUpdated(SyncList<SyncedQuestSlot>.Operation op, int index)
		{
			// An index outside the list skips the per-slot event, but the whole-list event still
			// fires.
			if (QuestSlotUpdated != null && index >= 0 && index < _questSlotList.Count)
			{
				QuestSlotUpdated(this, _questSlotList[index]);
			}
			if (QuestSlotListUpdated != null)
			{
				QuestSlotListUpdated(this, _questSlotList);
			}
		}

		protected override void HandleAdditionalInitialization(bool isNewBuilding) { }
		
		protected override void HandleTargetHandleInteraction(PermissionsType permissions, bool showBuildingUI)
		{
			base.HandleTargetHandleInteraction(permissions, showBuildingUI);
			
			// A building without state data counts as idle.
			if (_stateData != null && !_stateData.IsStateActive(BuildingStateIdentifier.IDLE))
			{
				return;
			}
			
			// Requires the OWN flag among the permission bits; other permissions get only the base
			// interaction.
			if ((permissions & PermissionsType.OWN) == PermissionsType.OWN && _panelManager != null)
			{
				QuestGiverBuildingPanel panel = _panelManager.ShowPanel(PanelViewIdentifier.QUEST_GIVER_BUILDING, false, true, true) as QuestGiverBuildingPanel;
				if (panel != null)
				{
					panel.SetupQuestInfo(this);
				}
			}
		}

		protected override void HandleBuildingStateChange(BuildingStateIdentifier oldState, BuildingStateIdentifier newState, System.TimeSpan timeElapsed)
		{
			base.HandleBuildingStateChange(oldState, newState, timeElapsed);
			
			if (newState == BuildingStateIdentifier.UPGRADING)
			{
				// Closes the quest panel only if it is the one showing, so other panels stay open
				// during an upgrade.
				if (_panelManager != null
				    && _panelManager.CurrentPanelId == PanelViewIdentifier.QUEST_GIVER_BUILDING)
				{
					_panelManager.ShowDefaultPanel(true, true);
				}
			}
			else if (newState == BuildingStateIdentifier.IDLE && _isInteractionTarget && _panelManager != null)
			{
				QuestGiverBuildingPanel panel = _panelManager.ShowPanel(PanelViewIdentifier.QUEST_GIVER_BUILDING, false, true, true) as QuestGiverBuildingPanel;
				if (panel != null)
				{
					panel.SetupQuestInfo(this);
				}
			}
		}
	}
}
