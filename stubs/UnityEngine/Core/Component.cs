// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the GetComponent family, enabled (OnEnable/OnDisable),
// coroutines and Invoke. The messages (Awake, Start, Update...) are found by reflection and sent by Lifecycle/PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awakeCalled;
        internal bool _startCalled;
        internal bool _enableCalled;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        public string tag
        {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
        }

        internal override string GetNameCore() => _gameObject != null ? _gameObject.name : base.GetNameCore();

        internal override void SetNameCore(string value)
        {
            if (_gameObject != null)
            {
                _gameObject.name = value;
            }
            else
            {
                base.SetNameCore(value);
            }
        }

        // Whether OnEnable/Update apply: Behaviour.enabled; other components count as enabled.
        internal virtual bool IsEnabledCore => true;

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public Component[] GetComponents(Type type) => _gameObject.GetComponents(type);

        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public Component GetComponentInChildren(Type type) => _gameObject.GetComponentInChildren(type);

        public Component GetComponentInChildren(Type type, bool includeInactive) => _gameObject.GetComponentInChildren(type, includeInactive);

        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public Component[] GetComponentsInChildren(Type type) => _gameObject.GetComponentsInChildren(type);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => _gameObject.GetComponentsInChildren(type, includeInactive);

        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

        public Component GetComponentInParent(Type type) => _gameObject.GetComponentInParent(type);

        public T[] GetComponentsInParent<T>() => _gameObject.GetComponentsInParent<T>();

        public T[] GetComponentsInParent<T>(bool includeInactive) => _gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (_gameObject != null && _gameObject.IsLive && _gameObject.activeInHierarchy && !_destroyed)
                {
                    if (value)
                    {
                        Lifecycle.EnsureAwake(this);
                        Lifecycle.EnsureEnabled(this);
                    }
                    else
                    {
                        Lifecycle.EnsureDisabled(this);
                    }
                }
            }
        }

        internal override bool IsEnabledCore => _enabled;

        public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy && !_destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        #region Coroutines

        /// <summary>
        /// Only the IEnumerator form is here: Unity also starts coroutines by method name and has
        /// StopAllCoroutines.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine couldn't be started: the routine is null");
                return null;
            }
            if (_gameObject == null || !_gameObject.IsLive || !_gameObject.activeInHierarchy || _destroyed)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);

        #endregion

        #region Invoke

        /// <summary>
        /// Each call runs once. Unity's InvokeRepeating and IsInvoking have no counterpart in this
        /// stub.
        /// </summary>
        public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time, -1f);

        public void CancelInvoke() => PlayerLoop.CancelInvoke(this, null);

        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);

        #endregion
    }
}
