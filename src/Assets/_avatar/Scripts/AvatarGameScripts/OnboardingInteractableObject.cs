/*
 * Makes an object into an IInteractable whose interaction only raises the Interacted event with
 * itself. Priority and whether movement is needed come from serialized fields. Both the
 * interaction point and the panning point are the object's own position, and chained interactions
 * are allowed and end the previous one.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
  public class OnboardingInteractableObject : AvatarMonoBehaviour, IInteractable
  {
    [SerializeField]
    private int _interactablePriority;
    [SerializeField]
    private bool _requireMovement;

    public event OnboardingInteractableObject.OnboardingInteractableEventHandler Interacted;

    public int Priority
    {
      get
      {
        return this._interactablePriority;
      }
    }

    public bool AllowChainedInteractions
    {
      get
      {
        return true;
      }
    }

    public bool EndPreviousInteractionOnChainedInteractions
    {
      get
      {
        return true;
      }
    }

    public bool RequireMovement
    {
      get
      {
        return this._requireMovement;
      }
    }

    public void EndInteraction()
    {
    }

    public Vector3 GetInteractionPoint()
    {
      return this.transform.position;
    }

    public Vector3 GetPanningPoint()
    {
      return this.transform.position;
    }

    /// <summary>
    /// The permissions argument is not checked, so every caller raises the event. Nothing happens
    /// when there are no subscribers.
    /// </summary>
    public void Interact(PermissionsType permissions)
    {
      if (this.Interacted == null)
        return;
      this.Interacted(this);
    }

    public delegate void OnboardingInteractableEventHandler(OnboardingInteractableObject interactable);
  }
}
