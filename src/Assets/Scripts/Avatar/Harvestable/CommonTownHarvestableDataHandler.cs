using UnityEngine;


using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
    public class CommonTownHarvestableDataHandler : BaseHarvestableDataHandler
    {
        public override void SaveData(HarvestableStateData stateData)
        {
            if (stateData == null)
            {
                Debug.LogError("CommonTownHarvestableDataHandler -- Attempted to save null data");
                return;
            }

            // All harvestables on the scene will be spawned via the harvestable bundle in these towns, why not have the saves there too?
            if (_playerDataService == null)
            {
                Debug.LogError("CommonTownHarvestableDataHandler -- Unable to access PDS");
                return;
            }
        }

        public override HarvestableStateData LoadData(long uniqueId)
        {
            // currently we are unable to retrieve disk-bundle data
            if (_playerDataService == null)
            {
                Debug.LogError("CommonTownHarvestableDataHandler -- Unable to access PDS");
                return null;
            }

            return null;
        }
    }
}
