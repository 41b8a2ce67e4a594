/*
 * Extends the quest feed item to switch between two sets of UI groups. After the base update runs,
 * the own-town groups are shown outside the common town and the common-town groups are shown
 * inside it.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Handles setting up an ActivityFeedQuestStateItem from a quest in the Common Town
    /// </summary>
    public class ActivityFeedCommonTownQuestStateItem : ActivityFeedQuestStateItem
    {
        #region Assigned SerializedFields

        [Header("Common Town Management")]
        [SerializeField] private RectTransform[] _ownTownGroups;
        [SerializeField] private RectTransform[] _commonTownGroups;

        #endregion

        #region Base Overrides
        
        public override void HandleItemUpdated()
        {
            base.HandleItemUpdated();

            // A missing level service counts as not being in the common town.
            bool isCommonTown = _levelInstanceService != null && _levelInstanceService.CurrentInstanceType == Services.Client.InstanceType.COMMON;

            for (int i = 0; i < _ownTownGroups.Length; i++)
            {
                GameObjectUtils.SetGameObjectActive(_ownTownGroups[i], !isCommonTown);
            }

            for (int i = 0; i < _commonTownGroups.Length; i++)
            {
                GameObjectUtils.SetGameObjectActive(_commonTownGroups[i], isCommonTown);
            }
        }

        #endregion
    }
}
