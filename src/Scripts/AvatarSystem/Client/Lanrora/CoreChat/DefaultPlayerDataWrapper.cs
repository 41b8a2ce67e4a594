/*
 * Holds a player's item list and emoji ids; the constructor leaves both lists null.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar
{
    public class DefaultPlayerDataWrapper
    {
        public List<ItemTuple> Inventory;
        public List<int> Emojis;

        public DefaultPlayerDataWrapper() {}
    }
}
