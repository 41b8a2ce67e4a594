/*
 * Serializable record of one map tile: its grid coordinates, terrain and road type, lock state,
 * and the ids of whatever sits on it. Object ids use -1 for empty. The obstruction, pollution and
 * occupancy flags are computed from these fields on each read rather than stored.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace DraroZo.Avatar
{
	[Serializable]
	public class TileData: BaseData
	{
		public static string TILE_COORDINATE_FORMAT = "({0}, {1})";

		public int XCoordinate;
		public int YCoordinate;

		private string _id;
		public TileType TileType;
		public RoadType RoadType;
		public RoadConnection RoadConnection;
		public int LockLevel;
		public bool TileLocked;

		public long ItemId;
		public long BuildingId;
		public long GiftId;
		public long StatueId;
		public long HarvestableId;
		public long LootId;
		public long RewardBoxId;

		private bool _tileOccupied;

		/// <summary>
		/// All object ids start at -1 so a new tile reads as unoccupied; LockLevel, TileLocked and
		/// the road fields keep their defaults.
		/// </summary>
		public TileData(TileType type, int tileX, int tileY)
		{
			TileType = type;
			XCoordinate = tileX;
			YCoordinate = tileY;
			BuildingId = -1;
			ItemId = -1;
			GiftId = -1;
			StatueId = -1;
			HarvestableId = -1;
			LootId = -1;
			RewardBoxId = -1;
		}

		public override string InternalName => _id;

		/// <summary>
		/// Only WATER tiles count as obstructed.
		/// </summary>
		public bool TileObstructed
		{
			get { return TileType == TileType.WATER; }
		}

		public bool TilePolluted
		{
			get
			{
				return TileType == TileType.POLLUTED_TILE_1 || TileType == TileType.POLLUTED_TILE_2 || TileType == TileType.POLLUTED_TILE_3
				       || TileType == TileType.POLLUTED_TILE_4 || TileType == TileType.POLLUTED_TILE_5 || TileType == TileType.POLLUTED_TILE_6
				       || TileType == TileType.POLLUTED_TILE_7 || TileType == TileType.POLLUTED_TILE_8 || TileType == TileType.POLLUTED_TILE_9;
			}
		}

		public bool TileOccupied
		{
			get
			{
				// The setter only stores an explicit flag, so writing false still reads true while
				// any listed id differs from -1 or the tile is locked; for example, BuildingId 12
				// with the flag false gives true.
				return _tileOccupied || ItemId != -1 || BuildingId != -1 || GiftId != -1 || StatueId != -1 || HarvestableId != -1 || TileLocked;
			}

			set { _tileOccupied = value; }
		}

		public override string ToString()
		{
			return string.Format(
				               "TileData ({0}, {1}) - Tile Type {2} - Road Type {3} (Connection {4}) - Object {5} - Occupied {6} - Obstructed {7} - Polluted {8} - Locked {9}",
				XCoordinate,
				YCoordinate,
				TileType,
				RoadType,
				RoadConnection,
				GetObjectString(),
				TileOccupied,
				TileObstructed,
				TilePolluted,
				TileLocked
			);
		}

		private string GetObjectString()
		{
			// Reports only the first positive id, checked in this order, so a tile holding both an
			// item and a building shows the item.
			if(ItemId > 0)
				return string.Format("Item (UID {0})", ItemId);

			if(BuildingId > 0)
				return string.Format("Building (UID {0})", BuildingId);

			if(GiftId > 0)
				return string.Format("Gift (UID {0})", GiftId);

			if(StatueId > 0)
				return string.Format("Statue (UID {0})", StatueId);

			if(HarvestableId > 0)
				return string.Format("Harvestable (UID {0})", HarvestableId);

			if(LootId > 0)
				return string.Format("Loot (UID {0})", LootId);

			return "N/A";
		}
	}
}
