/*
 * Declares the contract for handlers that save a harvestable's state data and load it by unique
 * id.
 */
namespace DraroZo.Avatar
{
   public abstract class BaseHarvestableDataHandler : AvatarMonoBehaviour
   {
        public abstract void SaveData(HarvestableStateData stateData);
        public abstract HarvestableStateData LoadData(long uniqueId);
    }
}
