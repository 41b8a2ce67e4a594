/*
 * After the base setup, sets the visiting panel's label either to a fixed common-area text or to
 * "Visiting {name}'s Town", using the NPC's fixed name or the owner profile's name.
 */
using UnityEngine;
using TMPro;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
	public class VisitingInstancePanel : BasePanel
	{
		[SerializeField]
		TextMeshProUGUI _visitingLabel;

		public override void Setup()
		{
			base.Setup();

			if(_levelInstanceService == null) { return; }

			if(_levelInstanceService.CurrentInstanceType == DraroZo.Services.Client.InstanceType.COMMON)
			{
				UIUtils.SetText(_visitingLabel, "Visiting Common Area");
			}
			else
			{
				// With neither an NPC instance nor an owner profile, the name stays empty and the
				// label reads "Visiting 's Town".
				string ownerName = string.Empty;
				if(_levelInstanceService.CurrentInstanceType == DraroZo.Services.Client.InstanceType.NPC)
				{
					ownerName = "Sarah";
				}
				else if(_levelInstanceService.OwnerProfile != null)
				{
					ownerName = _levelInstanceService.OwnerProfile.Name;
				}

				UIUtils.SetText(_visitingLabel, string.Format("Visiting {0}'s Town", ownerName));
			}
		}
	}
}
