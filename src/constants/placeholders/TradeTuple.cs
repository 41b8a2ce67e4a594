/*
 * Serializable trade: a requested item, an offered item and dialogue text.
 */
using System;

namespace DraroZo.Avatar
{
    [Serializable]
    public struct TradeTuple
    {
        public ItemTuple RequestItem;
        public ItemTuple OfferItem;
        public string DialogueText;
    }
}
