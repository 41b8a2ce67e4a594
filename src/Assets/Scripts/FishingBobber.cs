/*
 * On awake, passes the assigned animator and zero to the shared animator update helper.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
  public class FishingBobber : AvatarMonoBehaviour
  {
    public Animator _animator;

    private void Awake()
    {
      AnimatorUtils.UpdateAnimator(_animator, 0);
    }
  }
}
