using UnityEngine;

namespace DraroZo.Avatar.CodeHooks
{
    /// <summary>
    /// One touch (or emulated mouse button) of a frame, as InputController.GetInputs reads it
    /// </summary>
    public class InputTuple
    {
        public int InputId;
        public Vector2 Position;
        /// <summary>
        /// Emulated mouse buttons report TouchPhase values just as touches do.
        /// </summary>
        public TouchPhase InputPhase;
    }
}
