/*
 * Opens and closes a panel through optional Entry and Exit animator triggers. The GameObject is
 * deactivated one second after the Exit trigger, or at once when no animator is set.
 */
using System.Collections;
using UnityEngine;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class BasePanel : AvatarMonoBehaviour
    {
        [SerializeField]
        protected Animator _animator;

        private Coroutine _closePanelRoutine;

        /// <summary>
        /// Returns true for any id unless a subclass overrides it.
        /// </summary>
        public virtual bool HandlePanelControlPressed(ClosedPanelControlIdentifier id)
        {
            return true;
        }
        
        public virtual void Setup()
        {
            gameObject.SetGameObjectActive(true);

            // Cancels a close still pending from an earlier Close call; otherwise it would
            // deactivate the panel that was just reopened.
            if (_closePanelRoutine != null)
            {
                StopCoroutine(_closePanelRoutine);
                _closePanelRoutine = null;
            }

            if (_animator != null)
            {
                _animator.SetTrigger("Entry");
            }
        }

        public virtual void Close()
        {
            if (_animator != null)
            {
                _animator.SetTrigger("Exit");

                // Restarting the routine keeps only one pending deactivation, timed from the
                // latest Close call.
                if (_closePanelRoutine != null)
                {
                    StopCoroutine(_closePanelRoutine);
                }
                _closePanelRoutine = StartCoroutine(ClosePanelRoutine());
            }
            else
            {
                gameObject.SetGameObjectActive(false);
            }
        }

        public virtual void HandleHidden()
        {
        }

        private IEnumerator ClosePanelRoutine()
        {
            yield return new WaitForSeconds(1f);
            gameObject.SetGameObjectActive(false);
        }
    }
}
