/*
 * Runs actions on background threads and hands their callbacks back to Unity's main thread. Worker
 * threads enqueue coroutines under a shared lock, and the component's Update drains the queue each
 * frame and starts them with StartCoroutine. A ThreadDispatcher must therefore be attached to a
 * live GameObject for callbacks to run. Started threads are tracked in a list so StopAllThreads
 * can abort those still running.
 */
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace DraroZo.Services.Utils
{

	public class ThreadDispatcher : MonoBehaviour
	{
		private static Queue<IEnumerator> _coroutineQueue = new Queue<IEnumerator>();
		private static object _lock = new object();

		public void Update()
		{
			while (true)
			{
				IEnumerator coroutine;
				// The lock covers only the dequeue, so threads that are enqueuing are not held up
				// while a coroutine starts.
				lock (_lock)
				{
					if (_coroutineQueue.Count == 0)
					{
						break;
					}
					coroutine = _coroutineQueue.Dequeue();
				}
				StartCoroutine(coroutine);
			}
		}

		public static void AttachToGameObject(GameObject gameObject)
		{
			if (gameObject != null)
			{
				gameObject.AddComponent<ThreadDispatcher>();
				Debug.Log(string.Format("Attached thread dispatcher to {0}", gameObject.name));
				return;
			}

			throw new System.Exception("gameObject missing for ThreadDispatcher");
		}

		public static void ExecuteThreadedAction(System.Action threadAction, System.Action callback)
		{
			if (threadAction == null)
			{
				return;
			}

			//start a managed thread to do the threadAction, and then scheule the callback to run on main thread
			//using custom coroutine so as not to conflict with unity's coroutine assumptions
			CreateAndStartManagedThread(() =>
			{
				threadAction.Invoke();
				// The callback is queued only after threadAction returns; if threadAction throws,
				// SafeExecute logs the exception and the callback never runs.
				ExecuteCoroutineOnMainThread(ThreadCoroutine(callback));
			});
		}

		public static void ExecuteCoroutineOnMainThread(IEnumerator coroutine)
		{
			lock(_lock)
			{
				_coroutineQueue.Enqueue(coroutine);
			}
		}

		public static void CreateAndStartManagedThread(System.Action a)
		{
			System.Threading.Thread t = new System.Threading.Thread(() => 
			{
				SafeExecute(a);
			});
			AddThread(t);
		}

		public static void SafeExecute(System.Action a)
		{
			try {
				a.Invoke();
			} catch (System.Exception e) {
				Debug.LogError(e.ToString());
			}
			// Runs after the catch, so the thread leaves the tracked list whether or not the
			// action failed.
			RemoveThread(System.Threading.Thread.CurrentThread);
		}

		public static void AddThread(System.Threading.Thread t)
		{
			lock(_lock)
			{
				_threads.Add(t);
				t.Start();
			}
		}

		public static void RemoveThread(System.Threading.Thread t)
		{
			lock(_lock)
			{
				_threads.Remove(t);
			}
		}

		public static void StopAllThreads()
		{
			lock (_lock)
			{
				Thread[] threads = _threads.ToArray();

				foreach (var thread in threads)
				{
					UnityEngine.Debug.Log("Aborting thread " + thread.Name);
					thread.Abort();
				}
			}
		}

		private static List<System.Threading.Thread> _threads = new List<System.Threading.Thread>();

		static IEnumerator ThreadCoroutine(System.Action action)
		{
			// Yielding once makes the callback run on the frame after Update starts this
			// coroutine, always on the main thread.
			yield return string.Empty;
			if (action != null)
			{
				action();
			}
		}
	}
}
