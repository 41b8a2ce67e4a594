/*
 * Base for the quest objective rows. Setup fills the "done/total" label and the bar, chooses
 * between the in-progress and complete visuals, and reports completion through the out parameter.
 * Subclasses call it first and then add their own icon, text and hint button. The Animator is only
 * used for the shake that signals unmet requirements.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
  [RequireComponent(typeof(Animator))]
  public abstract class BaseQuestProgressItem : AvatarMonoBehaviour
  {
    [SerializeField]
    protected Button _showHintButton;

    [SerializeField]
    protected Image _questIcon;
    
    [SerializeField]
    protected Slider _progressBar;
    
    [SerializeField]
    protected TextMeshProUGUI _progressAmountLabel;
    
    [SerializeField]
    protected GameObject _progressCompleteIndicator;
    
    [SerializeField]
    protected GameObject _progressCompleteBar;
    
    [SerializeField]
    protected string _progressAmountTextFormat = "{0}/{1}";

    [SerializeField]
    protected Animator _animator;          // Show incomplete requirements shake animation

    [SerializeField]
    private OnboardingClickableObject _clickableObject;
    public OnboardingClickableObject ClickableObject => _clickableObject;

    /// <summary>
    /// The base always returns true and leaves objectiveId and the hint callback to subclasses.
    /// </summary>
    public virtual bool Setup(int objectiveId, int objectiveAmount, int progressionAmount, out bool progressComplete, Action<HintDataTuple> showHintsCallback)
    {
      progressComplete = progressionAmount >= objectiveAmount;
      // The shown progress is capped at the objective. For example, an objective of 10 with
      // progress 14 displays "10/10", fills the bar to 1 and marks the item complete.
      var displayedProgressionAmount = Mathf.Min(objectiveAmount, progressionAmount);

      UIUtils.SetText(_progressAmountLabel, string.Format(_progressAmountTextFormat, displayedProgressionAmount, objectiveAmount));
      UIUtils.SetFill(_progressBar, Mathf.Clamp01((float)displayedProgressionAmount / (float)objectiveAmount)); 
      GameObjectUtils.SetGameObjectActive(_progressBar, !progressComplete);
      GameObjectUtils.SetGameObjectActive(_progressCompleteBar, progressComplete);
      GameObjectUtils.SetGameObjectActive(_progressCompleteIndicator, progressComplete);

      // RequireComponent guarantees an Animator on this object, so a missing inspector reference
      // is filled here before the shake trigger needs it.
      if (_animator == null)
      {
        _animator = GetComponent<Animator>();
      }

      return true;
    }

    /// <summary>
    /// Fires the "Shake" trigger on the Animator from the inspector or from Setup.
    /// </summary>
    public void TriggerIncompleteRequirementsAnimation()
    {
      AnimatorUtils.SetTrigger(_animator, "Shake");
    }
  }
}
