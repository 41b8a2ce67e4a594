using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// What the input knew when an interaction was made (the world point that was tapped), for the interactables that need it
    /// </summary>
    public class InputInformationData
    {
        /// <summary>
        /// A world-space point; the server rebuilds it from this value alone.
        /// </summary>
        public Vector3 InputPosition;
    }
}
