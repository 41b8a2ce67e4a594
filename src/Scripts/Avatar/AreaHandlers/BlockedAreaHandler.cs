using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Area Handler to block an area from use which is not being used kind of like a boundary
    /// </summary>
    public class BlockedAreaHandler : AreaHandler
    {
        #region Protected Methods

        protected override void Start()
        {
        }

        #endregion Protected Methods

        #region Public Methods

		public override void RegisterTile(TileGenerator tileGenerator)
		{
			tileGenerator.TileOccupied = true;
		}

		#endregion Public methods
    }
}
