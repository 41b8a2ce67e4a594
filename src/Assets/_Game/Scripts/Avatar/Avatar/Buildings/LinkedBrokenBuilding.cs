using UnityEngine;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Represents a broken building as available on the server side.
	/// The building also contains a reference to the linked building 
	/// the components of which can be activated on the client side.
	/// </summary>
	public class LinkedBrokenBuilding : BrokenBuilding
	{
		#region Private Variables
		/// <summary>
		/// The linked building identifier. Must not be <c>BuildingIdentifier.INVALID</c>.
		/// </summary>
		[SerializeField] private BuildingIdentifier _linkedBuildingId;
		#endregion
	}
}
