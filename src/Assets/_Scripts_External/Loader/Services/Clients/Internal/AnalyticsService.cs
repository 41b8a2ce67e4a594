using UnityEngine;

using DraroZo.Avatar.Spawnable;

namespace DraroZo.Services.Client.Internal
{
    /// <summary>
    /// Tuple class uploaded to analytics service.
    /// </summary>
    public struct ProductDataTuple
    {
        public string ProductName;
        public string ProductType;
        public int ProductAmount;
    }
}
