// Stand-in for Unity's player loop and Time: one static entry that runs frames with a fixed delta, for the host and
// the tests. A frame: frame callbacks, FixedUpdate, Start (before a component's first Update), Update, Invoke,
// coroutines, LateUpdate, WaitForEndOfFrame coroutines, queued Destroy, scene loads. Frames take no real time,
// except a millisecond each while WWW/UnityWebRequest requests are running, so that their answers can arrive.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly List<Action> s_frameCallbacks = new List<Action>();
        private static readonly List<(Object obj, double time)> s_destroyQueue = new List<(Object, double)>();
        private static readonly List<Invocation> s_invokes = new List<Invocation>();

        // The fixed time step of a frame (Time.deltaTime at timeScale 1).
        public static float DeltaTime { get; set; } = 1f / 30f;

        public static void AddFrameCallback(Action callback) => s_frameCallbacks.Add(callback);

        // Runs an action on the main thread at the start of the next frame (SDK callbacks from other threads come this way).
        public static void Post(Action action)
        {
            lock (s_posted)
            {
                s_posted.Enqueue(action);
            }
        }

        private static readonly Queue<Action> s_posted = new Queue<Action>();

        private static void RunPosted()
        {
            Action[] actions;
            lock (s_posted)
            {
                actions = s_posted.ToArray();
                s_posted.Clear();
            }
            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                RunFrame();
            }
        }

        // Runs frames until the condition holds (checked before each frame); false if it did not within maxFrames.
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                RunFrame();
            }
            return condition();
        }

        // Destroys every live object and resets time, scene, coroutines, invokes and the Resources cache.
        public static void Reset()
        {
            foreach (GameObject go in Lifecycle.LiveObjects.ToArray())
            {
                if (Object.IsAlive(go) && go.transform._parent == null)
                {
                    Lifecycle.DestroyNow(go);
                }
            }
            foreach (ScriptableObject so in ScriptableObject.Live.ToArray())
            {
                Lifecycle.DestroyNow(so);
            }
            Lifecycle.LiveObjects.Clear();
            Lifecycle.LiveComponents.Clear();
            Coroutines.Clear();
            s_destroyQueue.Clear();
            s_invokes.Clear();
            Resources.ClearCache();
            Time.Reset();
            SceneManager.Reset();
        }

        public static void ApplicationPause(bool paused) => SendToAll("OnApplicationPause", paused);

        internal static void SendToAll(string message, object arg = null)
        {
            foreach (Component c in Lifecycle.LiveComponents.ToArray())
            {
                if (!c._destroyed && c._gameObject.activeInHierarchy && c.IsEnabledCore)
                {
                    if (arg == null)
                    {
                        Lifecycle.Send(c, message);
                    }
                    else
                    {
                        Lifecycle.Send(c, message, arg);
                    }
                }
            }
        }

        private static void RunFrame()
        {
            if (HttpExchange.InFlight > 0)
            {
                System.Threading.Thread.Sleep(1);
            }
            Time.Advance(DeltaTime);
            RunPosted();
            foreach (Action callback in s_frameCallbacks.ToArray())
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            Lifecycle.LiveComponents.RemoveAll(c => c._destroyed);
            Component[] components = Lifecycle.LiveComponents.ToArray();
            foreach (Component c in components)
            {
                if (IsRunning(c) && !c._startCalled)
                {
                    c._startCalled = true;
                    if (Lifecycle.Send(c, "Start") is System.Collections.IEnumerator routine && c is MonoBehaviour mb)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
            // FixedUpdate runs exactly once per frame here, after Start and before Update, and
            // Time.deltaTime inside it is the same scaled DeltaTime that Update sees. Unity
            // instead runs FixedUpdate zero or more times per frame, once for each whole
            // Time.fixedDeltaTime step that has passed, and reports that fixed step as deltaTime
            // inside it.
            Run(components, "FixedUpdate");
            Run(components, "Update");
            RunInvokes();
            Coroutines.Resume(false);
            Run(components, "LateUpdate");
            Coroutines.Resume(true);
            RunDestroyQueue();
            SceneManager.ProcessLoads();
        }

        private static bool IsRunning(Component c) => !c._destroyed && c._awakeCalled && c.IsEnabledCore && c._gameObject.activeInHierarchy;

        private static void Run(Component[] components, string message)
        {
            foreach (Component c in components)
            {
                if (c._startCalled && IsRunning(c))
                {
                    Lifecycle.Send(c, message);
                }
            }
        }

        #region Destroy queue

        internal static void QueueDestroy(Object obj, float delay) => s_destroyQueue.Add((obj, Time.TimeDouble + delay));

        private static void RunDestroyQueue()
        {
            foreach ((Object obj, double time) entry in s_destroyQueue.ToArray())
            {
                if (entry.time <= Time.TimeDouble)
                {
                    s_destroyQueue.Remove(entry);
                    Lifecycle.DestroyNow(entry.obj);
                }
            }
        }

        #endregion

        #region Invoke

        private sealed class Invocation
        {
            public MonoBehaviour Target;
            public string Method;
            public double Time;
            public float Repeat;
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat) =>
            s_invokes.Add(new Invocation { Target = target, Method = method, Time = Time.TimeDouble + delay, Repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            s_invokes.RemoveAll(i => i.Target == (object)target && (method == null || i.Method == method));

        private static void RunInvokes()
        {
            foreach (Invocation invocation in s_invokes.ToArray())
            {
                if (invocation.Time > Time.TimeDouble || !s_invokes.Contains(invocation))
                {
                    continue;
                }
                if (invocation.Repeat > 0f)
                {
                    invocation.Time += invocation.Repeat;
                }
                else
                {
                    s_invokes.Remove(invocation);
                }
                if (Object.IsAlive(invocation.Target))
                {
                    Lifecycle.SendByName(invocation.Target, invocation.Method);
                }
                else
                {
                    s_invokes.Remove(invocation);
                }
            }
        }

        #endregion
    }

    public static class Time
    {
        private static double s_time;

        internal static double TimeDouble => s_time;

        public static float time => (float)s_time;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static int frameCount { get; private set; }

        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            deltaTime = delta * timeScale;
            s_time += deltaTime;
        }

        internal static void Reset()
        {
            s_time = 0;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
