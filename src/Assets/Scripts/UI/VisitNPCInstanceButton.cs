/*
 * On an unlocked click, switches to the NPC instance if a level instance service exists.
 */
using Avatar;
using UnityEngine.UI;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
    public class VisitNPCInstanceButton : BaseButton
    {
        protected override void PerformAction()
        {
			base.PerformAction();
			
            if(_levelInstanceService == null)
            {
                return;
            }

            _levelInstanceService.ChangeToNPCInstance();
        }
    }
}
