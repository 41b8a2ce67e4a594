/*
 * Harvestable persistence for player towns, backed by the level instance service: loading asks the
 * service for the harvestable with the given unique id, and saving stops early outside a HOME
 * instance.
 */
using UnityEngine;


using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
    public class PlayerTownHarvestableDataHandler : BaseHarvestableDataHandler
    {
        public override void SaveData(HarvestableStateData stateData)   
        {
            // Without the service neither save nor load can go ahead, so both log an error and
            // return early, with load returning null.
            if (_levelInstanceService == null)
            {
                Debug.LogError("PlayerTownHarvestableDataHandler -- Failed to Save data, no access to LIS");
                return;
            }

            // don't save harvestables to disk, we want them to set on load
            if(_levelInstanceService.CurrentInstanceType != InstanceType.HOME)
            {
                return;
            }
        }

        public override HarvestableStateData LoadData(long uniqueId)
        {
            if(_levelInstanceService == null)
            {
                Debug.LogError("PlayerTownHarvestableDataHandler -- Failed to Load data, no access to LIS");
                return null;
            }
            
            HarvestableStateData harvestableStateData = _levelInstanceService.GetHarvestable(uniqueId, false);

            return harvestableStateData;
        }
    }
}
