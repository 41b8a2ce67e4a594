/*
 * Drives two Animators in step: the UI element's Animator on this GameObject, and a reward box
 * Animator handed in through SetRewardBoxAnimator. Each trigger, bool or finish call goes to both.
 * A missing box animator is logged, but the UI animator is still driven. RewardShown forwards a
 * reward index to NewRewardShown subscribers.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
  [RequireComponent(typeof (Animator))]
  public class RewardBoxAnimationHandler : MonoBehaviour
  {
    [SerializeField]
    private string _animationClipName;
    /// <summary>
    /// Fetched lazily from this GameObject on first use. RequireComponent keeps an Animator present
    /// there.
    /// </summary>
    private Animator _uiElementAnimator;
    /// <summary>
    /// Stays null until SetRewardBoxAnimator is called, and every call before that logs an error.
    /// </summary>
    private Animator _rewardBoxAnimator;

    public event RewardBoxAnimationHandler.RewardBoxAnimationEventHandler NewRewardShown;

    public void SetRewardBoxAnimator(Animator animator)
    {
      this._rewardBoxAnimator = animator;
    }

    /// <summary>
    /// The UI animator is set before the box animator is checked, so without a box animator the UI
    /// still changes and the two animators fall out of step.
    /// </summary>
    public void SetTrigger(string parameterName)
    {
      if ((Object) this._uiElementAnimator == (Object) null)
        this._uiElementAnimator = this.GetComponent<Animator>();
      this._uiElementAnimator.SetTrigger(parameterName);
      if ((Object) this._rewardBoxAnimator == (Object) null)
        Debug.LogError((object) "RewardBOxAnimationHandler -- No Reward Box Animator has been set");
      else
        this._rewardBoxAnimator.SetTrigger(parameterName);
    }

    public void SetBool(string parameterName, bool value)
    {
      if ((Object) this._uiElementAnimator == (Object) null)
        this._uiElementAnimator = this.GetComponent<Animator>();
      this._uiElementAnimator.SetBool(parameterName, value);
      if ((Object) this._rewardBoxAnimator == (Object) null)
        Debug.LogError((object) "RewardBOxAnimationHandler -- No Reward Box Animator has been set");
      else
        this._rewardBoxAnimator.SetBool(parameterName, value);
    }

    public void RewardShown(int rewardIndex)
    {
      if (this.NewRewardShown == null)
        return;
      this.NewRewardShown(rewardIndex);
    }

    /// <summary>
    /// Plays the serialized clip on layer 0 at normalized time 1, which jumps both animators to the
    /// clip's last frame instead of playing it through.
    /// </summary>
    public void FinishAnimation()
    {
      if ((Object) this._uiElementAnimator == (Object) null)
        this._uiElementAnimator = this.GetComponent<Animator>();
      this._uiElementAnimator.Play(this._animationClipName, 0, 1f);
      if ((Object) this._rewardBoxAnimator == (Object) null)
        Debug.LogError((object) "RewardBOxAnimationHandler -- No Reward Box Animator has been set");
      else
        this._rewardBoxAnimator.Play(this._animationClipName, 0, 1f);
    }

    public delegate void RewardBoxAnimationEventHandler(int rewardIndex);
  }
}
