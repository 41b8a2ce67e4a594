/*
 * Extends item state with gift details: sender id and name, a message and an amount, all fixed at
 * construction. IsOpen starts false and is the only gift-specific field left writable.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar
{
    public class GiftStateData : ItemStateData
    {
        // SERIALIZATION
        private int _senderAvatarId;
        private string _senderName;
        private string _message;
        private int _itemAmount;

        // DATA
        public bool IsOpen;

        /// <summary>
        /// A gift takes exactly one tile: the base call gets a new one-element list holding
        /// tileCoordinate as its occupied tiles.
        /// </summary>
        public GiftStateData(int itemId, int itemAmount, string senderName, string placerId, string message, long uniqueId, SerializableVector2i tileCoordinate, CardinalRotationIdentifier rotation, int senderAvatarId) : base(itemId, uniqueId, placerId, tileCoordinate, new List<SerializableVector2i>{tileCoordinate}, rotation)
        {
            _itemAmount = itemAmount;
            _senderName = senderName;
            _message = message;
            _senderAvatarId = senderAvatarId;
            IsOpen = false;
        }

        public int SenderAvatarId => _senderAvatarId;
        public string SenderName => _senderName;
        public string Message => _message;
        public int ItemAmount => _itemAmount;
    }
}
