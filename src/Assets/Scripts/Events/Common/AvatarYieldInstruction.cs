/*
 * Lets a coroutine wait on a bool predicate: yielding this keeps the coroutine suspended while the
 * predicate returns true, and it is checked each time Unity reads keepWaiting.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar.Events
{
    public class AvatarYieldInstruction : CustomYieldInstruction
    {
        private Func<bool> _predicate = default;

        public AvatarYieldInstruction(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get
            {
                if (_predicate == null)
                    throw new InvalidOperationException("AvatarYieldInstruction -- Missing predicate");

                return _predicate();
            }
        }
    }
}
