/*
 * Base for minigame screens: Awake calls the virtual Init so subclasses reset their widgets, and
 * making the minigame UI visible hides the main game UI through the panel manager, and the
 * reverse.
 */
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class MinigameUI : AvatarMonoBehaviour
    {
        // ***** PUBLIC FIELDS *****

        public Button ExitButton;

        // ***** PUBLIC METHODS *****

        private void Awake()
        {
            Init();
        }

        public virtual void Init()
        {

        }

        public virtual void SetMinigameUIVisibility(bool visible)
        {
            GameObjectUtils.SetGameObjectActive(this.gameObject, visible);
            // The minigame UI and the game UI are always set to opposite visibility.
            _panelManager.SetGameUIVisibility(!visible);
        }
    }
}
