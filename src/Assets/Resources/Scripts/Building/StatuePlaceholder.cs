/*
 * Turns a placed statue marker into StatueStateData carrying the serialized hat and mask ids, the
 * fixed value 211, the given unique id, an empty string, the tile coordinates of its position and
 * its rotation.
 */
using SimpleJSON;
using UnityEngine;

namespace DraroZo.Avatar {
	public class StatuePlaceholder : BasePlaceholder {
		[SerializeField]
		private int _hatId;
		[SerializeField]
		private int _maskId;

		public override PlaceholderTypeIdentifier Type {
			get {
				return PlaceholderTypeIdentifier.STATUE;
			}
		}

		public override BaseStateData GenerateStateData(long uniqueId, TileMapController tileMapController) {
			return new StatueStateData(
				_hatId,
				_maskId,
				211,
				uniqueId,
				string.Empty,
				tileMapController.ConvertWorldPosToTileCoordinates(transform.position),
				_desiredRotation
			);
		}
	}
}
