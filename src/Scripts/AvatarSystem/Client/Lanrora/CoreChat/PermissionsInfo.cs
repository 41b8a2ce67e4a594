/*
 * Tracks permission flags per player tag, treating PermissionsType as a bit set: adding ORs bits
 * into the player's entry, removing clears them with AND-NOT, and a check requires every requested
 * bit. For example, a player holding A|B passes a check for A but fails one for A|C. Unknown tags
 * fail every check and removal for them does nothing, while removing all bits keeps the entry with
 * no bits set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class PermissionsInfo
    {
        private Dictionary<string, PermissionsType> _permissionsList;

        public PermissionsInfo()
        {
            _permissionsList = new Dictionary<string, PermissionsType>();
        }

        public void AddPermission(string playerLanroraTag, PermissionsType type)
        {
            if (_permissionsList != null)
            {
                if (_permissionsList.ContainsKey(playerLanroraTag))
                {
                    _permissionsList[playerLanroraTag] = _permissionsList[playerLanroraTag] | type;
                }
                else
                {
                    _permissionsList.Add(playerLanroraTag, type);
                }
            }
        }

        public void RemovePermission(string playerLanroraTag, PermissionsType type)
        {
            if (_permissionsList != null && _permissionsList.ContainsKey(playerLanroraTag))
            {
                _permissionsList[playerLanroraTag] = _permissionsList[playerLanroraTag] & ~type;
            }
        }

        public bool HasPermission(string playerLanroraTag, PermissionsType type)
        {
            if (_permissionsList != null)
            {
                return _permissionsList.ContainsKey(playerLanroraTag) && ((_permissionsList[playerLanroraTag] & type) == type);
            }
            else
            {
                Debug.LogError("Permissions error: permissions structure is null");
                return false;
            }
        }
    }
}
