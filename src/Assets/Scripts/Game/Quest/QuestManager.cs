/*
 * Keeps a client-side copy of a town's active quests, which the server shares through a networked
 * sync list, and raises static events when quests appear or disappear. SyncedQuest flattens a
 * Quest into plain fields, storing the size enum as an int, so it can travel in the sync list; its
 * explicit cast rebuilds a Quest on receipt. On client setup, existing entries are replayed into
 * the cache, the list callback is attached for later changes, and the milestone manager is
 * initialised.
 */
using DraroZo.Avatar;
using DraroZo.Services;
using DraroZo.Services.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	
	public struct SyncedQuest
	{
		public int QuestId;
		public int Giver;
		public int Size;
		public int GoldReward;
		public int ExpReward;

		public ItemTuple[] RequiredItems;

		/// <summary>
		/// The giver id is passed in rather than read from the quest; the reverse cast writes it
		/// back into Quest.Giver.
		/// </summary>
		public SyncedQuest(Quest quest, int giverId)
		{
			QuestId = quest.QuestId;
			Giver = giverId;
			GoldReward = quest.GoldReward;
			ExpReward = quest.ExpReward;
			RequiredItems = quest.RequiredItems.ToArray();
			Size = (int)quest.Size;
		}

		public static explicit operator Quest(SyncedQuest syncedQuest)
		{
			// Rewards are copied from the synced fields after construction, and required items are
			// appended one by one to the new quest's list.
			var quest = new Quest(syncedQuest.QuestId, (QuestSize)syncedQuest.Size, 0, 0);
            quest.Giver = syncedQuest.Giver;
            quest.ExpReward = syncedQuest.ExpReward;
            quest.GoldReward = syncedQuest.GoldReward;
            for (int i = 0; i < syncedQuest.RequiredItems.Length; i++)
            {
                quest.RequiredItems.Add(syncedQuest.RequiredItems[i]);
            }
            return quest;
        }
	}

	public partial class QuestManager : NetworkedAvatarMonoBehaviour
	{
		public delegate void ActiveQuestEventHandler(DraroZo.Services.Shared.Quest quest);
		public static event ActiveQuestEventHandler ActiveQuestAdded;
		public static event ActiveQuestEventHandler ActiveQuestRemoved;

		public class QuestSyncList : SyncListStruct<SyncedQuest>
		{
		}

		#region variables

		private List<DraroZo.Services.Shared.Quest> _cachedActiveQuests;
		static readonly List<QuestSize> _commonTownQuestSizes = new List<QuestSize>() { QuestSize.COMMON_MARKET, QuestSize.COMMON_TUNDRA, QuestSize.COMMON_CITY };
		static readonly List<QuestSize> _questGiverBuildingQuestSizes = new List<QuestSize> { QuestSize.QUEST_BUILDING_SHORT, QuestSize.QUEST_BUILDING_SHORT2,
			QuestSize.QUEST_BUILDING_MEDIUM, QuestSize.QUEST_BUILDING_MEDIUM2, QuestSize.QUEST_BUILDING_MEDIUM3, QuestSize.QUEST_BUILDING_MEDIUM4,
			QuestSize.QUEST_BUILDING_LONG, QuestSize.QUEST_BUILDING_LONG2, QuestSize.QUEST_BUILDING_LONG3};
		const float QUEST_STATE_CHECK_TIME = 5f;
		static LanroraLogger _logger = new LanroraLogger(typeof(QuestManager));

		QuestSyncList _activeQuestList = new QuestSyncList();
		public List<DraroZo.Services.Shared.Quest> CachedActiveQuests {
			get { return _cachedActiveQuests; }
		}

		NPCQuestEventHandler _eventHandler;

		Dictionary<CharacterIdentifier, DraroZo.Services.Shared.Quest> _activeQuestLookup;
		List<CharacterIdentifier> _questNPCs;
		float _questStateCheckTimer;
		#endregion
		#region methods
		/// <summary>
		/// Returns the first cached quest whose Giver equals npcId, or the list's default when none
		/// matches; the cache exists only after SetupAsClient has run.
		/// </summary>
		public DraroZo.Services.Shared.Quest GetActiveQuest(int npcId)
		{
			return _cachedActiveQuests.Find((quest) => { return quest.Giver == npcId; });
		}

		protected override void OnClientUpdate() { }
        protected override void SetupAsClient(bool localClientReady) {
			// The cache starts empty, so the first replayed call counts every synced quest as new
			// and raises ActiveQuestAdded; the remaining calls find them already cached and raise
			// nothing.
			_cachedActiveQuests = new List<DraroZo.Services.Shared.Quest>(_activeQuestList.Count);
			for(int i = 0; i < _activeQuestList.Count; i++)
			{
				OnActiveQuestListModified(SyncList<SyncedQuest>.Operation.OP_ADD, i);
			}
			_activeQuestList.Callback = OnActiveQuestListModified;
			// The town's quests are here: the milestone manager can start tracking
			AvatarInitializer.Instance.GameManager.MilestoneManager.Init();
		}

        protected override void SetupAsLocalClient() { }

		// Mirrors the synced list into the cached quests and reports the quests that came and went
		private void OnActiveQuestListModified(SyncList<SyncedQuest>.Operation op, int index)
		{
			// The op and index are ignored: every change rebuilds the whole cache from the sync
			// list, then compares old and new entries by QuestId together with Giver. Going from
			// (quest 1, giver 4), (quest 2, giver 5) to (quest 2, giver 5), (quest 3, giver 6)
			// raises ActiveQuestAdded for quest 3 and ActiveQuestRemoved for quest 1.
			List<DraroZo.Services.Shared.Quest> previousQuests = _cachedActiveQuests;
			_cachedActiveQuests = new List<DraroZo.Services.Shared.Quest>(_activeQuestList.Count);
			for (int i = 0; i < _activeQuestList.Count; i++)
			{
				_cachedActiveQuests.Add((DraroZo.Services.Shared.Quest)_activeQuestList[i]);
			}

			foreach (DraroZo.Services.Shared.Quest quest in _cachedActiveQuests.Where(q => !previousQuests.Exists(p => p.QuestId == q.QuestId && p.Giver == q.Giver)))
			{
				if (ActiveQuestAdded != null) ActiveQuestAdded(quest);
			}
			foreach (DraroZo.Services.Shared.Quest quest in previousQuests.Where(p => !_cachedActiveQuests.Exists(q => q.QuestId == p.QuestId && q.Giver == p.Giver)))
			{
				if (ActiveQuestRemoved != null) ActiveQuestRemoved(quest);
			}
		}

        /// <summary>
        /// Both helpers only test whether the quest's Size appears in a fixed static list.
        /// </summary>
        public static bool IsCommonTownQuest( DraroZo.Services.Shared.Quest quest ) => _commonTownQuestSizes.Contains( quest.Size );
        public static bool IsQuestFromQuestGiverBuilding( DraroZo.Services.Shared.Quest quest ) => _questGiverBuildingQuestSizes.Contains( quest.Size );

        #region server
        protected override void OnServerUpdate() { }
        protected override void SetupAsServer() { }
		#endregion
		#endregion
	}
}
