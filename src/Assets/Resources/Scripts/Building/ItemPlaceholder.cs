/*
 * Turns a placed item marker into ItemStateData. The world position is snapped to tile
 * coordinates, and the construction grid covering the _size footprint at _desiredRotation is read
 * from the tile map at those coordinates.
 */
using SimpleJSON;
using System;
using UnityEngine;

namespace DraroZo.Avatar {
	public class ItemPlaceholder : BasePlaceholder {
		[SerializeField]
		private int _itemId;

		public override PlaceholderTypeIdentifier Type {
			get {
				return PlaceholderTypeIdentifier.ITEM;
			}
		}

		public override BaseStateData GenerateStateData(long uniqueId, TileMapController tileMapController) {
			SerializableVector2i closestTileCoords = tileMapController.ConvertWorldPosToTileCoordinates(transform.position);
			return new ItemStateData(
				_itemId,
				uniqueId,
				string.Empty,
				closestTileCoords,
				tileMapController.GetConstructionGridAt(closestTileCoords, (int)_size.x, (int)_size.y, (int)_desiredRotation),
				_desiredRotation
			);
		}
	}
}
