/*
 * Turns a harvestable placeholder into HarvestableStateData that carries its serialized id, area
 * and required permissions, placed at the tile under its position.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class HarvestablePlaceholder : BasePlaceholder
    {
        [SerializeField] private int _harvestableId = 0;
        [SerializeField] private int _areaId = -1;
        [SerializeField] private PermissionsType _requiredPermissions = PermissionsType.OWN;

        public override PlaceholderTypeIdentifier Type { get { return PlaceholderTypeIdentifier.HARVESTABLE; } }

        public override BaseStateData GenerateStateData(long uniqueId, TileMapController tileMapController)
        {
            // Only the single tile under the transform is used; size and rotation are not read
            // here.
            return new HarvestableStateData(uniqueId, _harvestableId, _areaId, _requiredPermissions, tileMapController.ConvertWorldPosToTileCoordinates(this.transform.position) );
        }
    }
}
