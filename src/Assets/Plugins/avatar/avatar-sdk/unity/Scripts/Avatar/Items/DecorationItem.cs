/*
 * Decoration whose interaction plays the base animation and sound, then opens the item info panel.
 * A purchase button is offered only in a common-area instance and only for items marked
 * purchasable there. The price comes from the config's conversion data for the item, where the
 * category with value 3 supplies the currency id and rate. Each missing piece disables the
 * purchase button and returns.
 */
using System.Linq;
using DraroZo.Avatar.UI;
using UnityEngine;
using UnityEngine.Networking;


namespace DraroZo.Avatar
{
  public class DecorationItem : BaseItem
  {

    [SerializeField]
    private bool _purchasableInCommonArea;

    protected override void HandleTargetHandleInteract(PermissionsType permissions)
    {
      base.HandleTargetHandleInteract(permissions);

      // Without a panel manager or state data no panel opens, but the base feedback has already
      // played.
      if (_panelManager == null || _itemStateData == null)
      {
        return;
      }

      ItemInfoPanel infoPanel = _panelManager.ShowInfoPanel(PanelViewIdentifier.ITEM_INFO, _itemStateData.ItemId, false, false) as ItemInfoPanel;

      if(infoPanel != null)
      {
        infoPanel.SetUniqueId(_itemStateData.UniqueId);
      }

      //purchasing is only available for items in the common area
      if (!_purchasableInCommonArea || _levelInstanceService == null || _levelInstanceService.CurrentInstanceType != Services.Client.InstanceType.COMMON)
      {
        if (infoPanel != null)
        {
          infoPanel.DisablePurchaseButton();
        }
        return;
      }

      if (_configData == null)
      {
        if (infoPanel != null)
        {
          infoPanel.DisablePurchaseButton();
        }
        return;
      }

      if (_config == null)
      {
        if (infoPanel != null)
        {
          infoPanel.DisablePurchaseButton();
        }
        return;
      }

      ItemConversionTuple conversionData = _config.GetItemConversionData(_configData.Id);
      if (conversionData == null || conversionData.ConversionCategories == null || conversionData.ConversionCategories.Count == 0)
      {
        if (infoPanel != null)
        {
          infoPanel.DisablePurchaseButton();
        }
        return;
      }

      //find the conversion category used for purchasing
      ItemConversionCategoryTuple conversionCategory = conversionData.ConversionCategories.FirstOrDefault(category => category.Category == 3);
      if (conversionCategory == null)
      {
        if (infoPanel != null)
        {
          infoPanel.DisablePurchaseButton();
        }
        return;
      }

      if (infoPanel != null)
      {
        // The int cast truncates any fractional conversion rate toward zero.
        infoPanel.SetupPurchaseButton(transform, _configData.Id, new ItemTuple(){ Id = conversionCategory.ToId, Value = (int)conversionCategory.ConversionRate });
      }

    }

  }
}
