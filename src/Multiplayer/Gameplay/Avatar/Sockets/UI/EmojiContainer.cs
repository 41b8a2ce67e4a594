/*
 * Fills a pooled list of emoji buttons for either the town chat or the regular chat. Setup walks
 * the configured emojis and keeps those allowed in the chosen chat. It hands each one to the next
 * pooled item, creating and parenting a new item when the pool runs out. Pooled items left unused
 * are hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
    using DraroZo.Avatar.Utils;

    public class EmojiContainer : AvatarMonoBehaviour
    {
        [SerializeField]
        private Transform       _emojiItemParent;
        [SerializeField]
        private EmojiItem       _emojiItemPrefab;

        private List<EmojiItem> _cachedEmojiItems;
        
        public void Setup(bool inTownChat, Action<EmojiConfigData, bool> sendEmojiCallback)
        {
            // With no config or no emojis, this returns before touching the pool, so earlier items
            // stay as they were.
            if (_config == null)
                return;

            List<EmojiConfigData> allEmojis = _config.GetAllEmojis();
            if (allEmojis == null || allEmojis.Count == 0)
                return;

            if (_cachedEmojiItems == null)
                _cachedEmojiItems = new List<EmojiItem>();
            
            int currentEmojiIndex = 0;
            EmojiItem curEmojiItem = null;
            for (int i = 0; i < allEmojis.Count; i++)
            {
                bool canDisplay = false;
                if (inTownChat)
                    canDisplay = allEmojis[i].AvailableInTownChat;
                else
                    canDisplay = allEmojis[i].AvailalbleInChat;
                
                if (canDisplay == false)
                    continue;
                
                // currentEmojiIndex counts filled slots, not emojis; a slot whose Setup reports
                // unavailable is reused for the next emoji.
                if (currentEmojiIndex < _cachedEmojiItems.Count)
                {
                    curEmojiItem = _cachedEmojiItems[currentEmojiIndex];
                }
                else
                {
                    curEmojiItem = Instantiate(_emojiItemPrefab);
                    if (curEmojiItem == null)
                        continue;
                    
                    GameObjectUtils.SetParent(curEmojiItem, _emojiItemParent, false);
                    _cachedEmojiItems.Add(curEmojiItem);
                }

                if (curEmojiItem != null)
                {
                    // The send callback goes straight to the item; only a true return shows the
                    // item and moves on to the next slot.
                    bool emojiAvailable = curEmojiItem.Setup(allEmojis[i], sendEmojiCallback);
                    if (emojiAvailable)
                    {
                        GameObjectUtils.SetGameObjectActive(curEmojiItem, true);
                        currentEmojiIndex++;
                    }
                }
            }

            // Example: with 8 pooled items and 6 allowed emojis, of which 5 are available, slots
            // 0–4 are shown and 5–7 hidden, including any slot last refused by Setup.
            for (; currentEmojiIndex < _cachedEmojiItems.Count; currentEmojiIndex++)
            {
                GameObjectUtils.SetGameObjectActive(_cachedEmojiItems[currentEmojiIndex], false);
            }
        }
    }
}
