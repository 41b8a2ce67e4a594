using DraroZo.Avatar.Cutscenes;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class CutsceneEventController : AvatarMonoBehaviour
    {
        private CutscenePanel _cutscenePanel;

        public void Setup(CutscenePanel panel)
        {
            _cutscenePanel = panel;
        }

        public void OnDisable()
        {
            _cutscenePanel = null;
        }

        /// <summary>
        /// Should be called by an animation in a cutscene, marking the end of the cutscene.
        /// </summary>
        private void CutsceneEnded()
        {
            if (_cutscenePanel != null)
            {
                _cutscenePanel.HandleCutsceneEnded();
            }
        }
    }
}
