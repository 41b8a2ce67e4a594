// Stand-in for Unity's UnityEngine.Events (UnityEvent family, UnityAction delegates): runtime listeners
// really get called; persistent (inspector-made) listeners do not exist here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                _listeners.Add(call);
            }
        }

        protected void RemoveCall(Delegate call)
        {
            // This removes only the last equal listener, so a listener added twice stays once.
            // Unity's RemoveListener removes every runtime listener with the same target and
            // method.
            int index = _listeners.LastIndexOf(call);
            if (index >= 0)
            {
                _listeners.RemoveAt(index);
            }
        }

        // Invoke over a copy, so that listeners may add or remove listeners while being called.
        protected void InvokeCalls(Action<Delegate> invoke)
        {
            foreach (Delegate listener in _listeners.ToArray())
            {
                invoke(listener);
            }
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() => InvokeCalls(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => InvokeCalls(d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeCalls(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeCalls(d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
    }
}
