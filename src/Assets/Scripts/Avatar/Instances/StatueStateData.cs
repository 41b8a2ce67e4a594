/*
 * Extends item state with the hat and mask ids a statue currently shows; the statue takes only its
 * own tile. ToString lists these together with the inherited ids and tile coordinate, one per
 * line.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar
{
	public class StatueStateData : ItemStateData
	{
		public int CurrentHatId;
		public int CurrentMaskId;

		public StatueStateData(int currentHatId, int currentMaskId, int itemId, long uniqueId, string placerId, SerializableVector2i tileCoordinate, CardinalRotationIdentifier rotation) : base(itemId, uniqueId, placerId, tileCoordinate, new List<SerializableVector2i>{tileCoordinate},rotation)
		{
			CurrentHatId = currentHatId;
			CurrentMaskId = currentMaskId;
		}

	    public override string ToString()
	    {
		    return $"Current Hat: {CurrentHatId}\nCurrent Mask: {CurrentMaskId}\nItem Id: {ItemId}\nUnique ID: {UniqueId}\nPlacer Id: {PlacerId}\nTile Coordinate {TileCoordinate}";
	    }
	}
}
