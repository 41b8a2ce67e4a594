// Stand-in for Unity's coroutine scheduler and yield instructions: yield null, WaitForSeconds (against Time.time),
// WaitForEndOfFrame, WaitUntil, WaitWhile, CustomYieldInstruction,
// AsyncOperation, a nested IEnumerator or Coroutine; StopCoroutine; coroutines end when their object is deactivated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) => _seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => _predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _routine;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _waitFor;
        internal int _waitFrame;
        internal double _resumeAt;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
            _stack.Push(routine);
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            s_running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, object routine)
        {
            foreach (Coroutine co in s_running)
            {
                if (co._owner == (object)owner && (co == routine || co._routine == routine))
                {
                    co._done = true;
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_running)
            {
                if (co._owner == (object)owner)
                {
                    co._done = true;
                }
            }
        }

        internal static void Clear() => s_running.Clear();

        // Resumes the coroutines whose wait is over; endOfFrame: the WaitForEndOfFrame pass, else the pass after Update.
        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine co in s_running.ToArray())
            {
                if (!co._done && IsReady(co, endOfFrame))
                {
                    Step(co);
                }
            }
            s_running.RemoveAll(co => co._done);
        }

        private static bool IsReady(Coroutine co, bool endOfFrame)
        {
            switch (co._waitFor)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case Coroutine other:
                    return other._done;
                case AsyncOperation op:
                    return !endOfFrame && Time.frameCount > co._waitFrame && op.isDone;
                case WaitForSeconds _:
                    return !endOfFrame && Time.frameCount > co._waitFrame && Time.TimeDouble >= co._resumeAt;
                default:
                    return !endOfFrame && Time.frameCount > co._waitFrame;
            }
        }

        // Runs the routine to its next yield; a yielded IEnumerator (CustomYieldInstruction too) runs nested, in place.
        private static void Step(Coroutine co)
        {
            co._waitFor = null;
            while (!co._done)
            {
                if (!Object.IsAlive(co._owner))
                {
                    co._done = true;
                    return;
                }
                IEnumerator top = co._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co._owner);
                    co._done = true;
                    return;
                }
                if (!moved)
                {
                    co._stack.Pop();
                    co._done = co._stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co._stack.Push(nested);
                    continue;
                }
                co._waitFor = current;
                co._waitFrame = Time.frameCount;
                if (current is WaitForSeconds wait)
                {
                    co._resumeAt = Time.TimeDouble + wait._seconds;
                }
                if (current is Coroutine other && other._done)
                {
                    continue;
                }
                return;
            }
        }
    }
}
