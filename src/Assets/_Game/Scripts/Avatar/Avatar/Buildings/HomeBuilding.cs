using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Represents a empty building as available on the server side.
	/// </summary>
	public class HomeBuilding : BaseBuilding
	{
		#region Overrides
		protected override bool AllowOtherStatesDuringUpgrade
		{
			get { return true; }
		}

		protected override void HandleAdditionalInitialization(bool isNewBuilding)
		{
		}
		#endregion
	}
}
