/*
 * Base class for the flea market slot panels. It stores the building and sale slot being viewed,
 * marks the slot as selected during setup, and clears that mark on Close. Subclasses call
 * SetupBuildingAndSlot after their own state checks. ShowNextFleaMarketPanel then passes the
 * stored pair on to whichever flea market panel is shown next.
 */
using DraroZo.Avatar.Data.Runtime;
using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
    public abstract class FleaMarketPanel : BaseBuildingPanel
    {
        protected FleaMarketBuilding _currentFleaMarket;
        protected FleaMarketSaleSlot _currentSaleSlot;

        public virtual void SetupBuildingAndSlot(FleaMarketBuilding fleaMarketBuilding, FleaMarketSaleSlot fleaMarketSlot)
        {
            _currentFleaMarket = fleaMarketBuilding;
            _currentSaleSlot = fleaMarketSlot;

            // Selection is applied even when the building or its config is missing, so Close can
            // still undo it later.
            if(_currentSaleSlot != null)
            {
                _currentSaleSlot.HandleSlotSelection(true);
            }

            if(fleaMarketBuilding == null || fleaMarketBuilding.ConfigData == null)
            {
                return;
            }

            if(_panelManager != null)
            {
                SetBuildingInfo(fleaMarketBuilding);

                // Visitors get a possessive title. This happens when the OWN flag is not fully
                // set, the instance is not an NPC instance and an owner profile exists. For
                // example, owner name X and config name Flea Market give "X's Flea Market".
                if (_levelInstanceService != null && (_levelInstanceService.CurrentPermissions & PermissionsType.OWN) != PermissionsType.OWN && _levelInstanceService.CurrentInstanceType != InstanceType.NPC && _levelInstanceService.OwnerProfile != null)
                {
                    SetCustomBuildingName($"{_levelInstanceService.OwnerProfile.Name}'s {fleaMarketBuilding.ConfigData.Name}");
                }
            }
        }

        protected void ShowNextFleaMarketPanel(PanelViewIdentifier panelId)
        {
            if(_panelManager == null)
            {
                return;
            }

            // A shown panel that is not a FleaMarketPanel is left without setup.
            var nextPanel = _panelManager.ShowPanel(panelId, false, true, true) as FleaMarketPanel;
            if(nextPanel != null)
            {
                nextPanel.SetupBuildingAndSlot(_currentFleaMarket, _currentSaleSlot);
            }
        }

        public override void Close()
        {
            base.Close();

            if(_currentSaleSlot != null)
            {
                _currentSaleSlot.HandleSlotSelection(false);
            }
        }
    }
}
