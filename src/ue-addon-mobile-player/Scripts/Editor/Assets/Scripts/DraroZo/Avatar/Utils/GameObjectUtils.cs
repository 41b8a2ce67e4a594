/*
 * Extension helpers for Unity objects that check for null before they reparent, reorder, activate
 * or enable anything, plus resource loading through a static cache keyed by path. The
 * MonoBehaviour, Component and GameObject overloads forward to the Transform or GameObject
 * overloads, which do the actual work. The instantiate helpers read the cache through
 * GetCachedResource, which falls back to Resources.Load, and they return null or default(T) after
 * logging when loading fails. Scene lookups find an object by tag or by component type and return
 * a component from it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace DraroZo.Avatar.Utils
{
    public static class GameObjectUtils
	{
		#region Caching

		/// <summary>
		/// Created lazily on first access and static, so it is shared by all callers and lives as
		/// long as the app domain. Entries can hold null when a load failed.
		/// </summary>
		private static Dictionary<string, Object> _cachedResources;
		public static Dictionary<string, Object> CachedResources
		{
			get
			{
				if (_cachedResources == null)
				{
					_cachedResources = new Dictionary<string, Object>();
				}

				return _cachedResources;
			}
		}

		#endregion

		#region Transform Utilities

		public static void SetParent(this MonoBehaviour monoBehaviour, Transform parent, bool worldPositionStays = true)
		{
			if (monoBehaviour != null)
			{
				SetParent(monoBehaviour.transform, parent, worldPositionStays);
			}
		}

		public static void SetParent(this GameObject gameObject, Transform parent, bool worldPositionStays = true)
		{
			if (gameObject != null)
			{
				SetParent(gameObject.transform, parent, worldPositionStays);
			}
		}

		public static void SetParent(this Transform transform, Transform parent, bool worldPositionStays = true)
		{
			// A null parent makes the call do nothing, so these overloads can't be used to detach
			// an object to the scene root.
			if (transform != null && parent != null)
			{
				transform.SetParent(parent, worldPositionStays);
			}
		}

		public static void SetSiblingIndex(this MonoBehaviour behaviour, int siblingIndex)
		{
			if (behaviour != null && behaviour.transform != null)
			{
				SetSiblingIndex(behaviour.transform, siblingIndex);
			}
		}

		public static void SetSiblingIndex(this GameObject gameObject, int siblingIndex)
		{
			if (gameObject != null)
			{
				SetSiblingIndex(gameObject.transform, siblingIndex);
			}
		}

		public static void SetSiblingIndex(this Transform transform, int siblingIndex)
		{
			if (transform != null)
			{
				// Any negative index, such as -1, moves the transform to the end of its siblings.
				if (siblingIndex < 0)
				{
					transform.SetAsLastSibling();
				}
				else
				{
					transform.SetSiblingIndex(siblingIndex);
				}
			}
		}

		public static void SetGameObjectActive(this Component behaviour, bool activeState)
		{
			if (behaviour != null && behaviour.gameObject)
			{
				SetGameObjectActive(behaviour.gameObject, activeState);
			}
		}

		public static void SetGameObjectActive(this GameObject gameObject, bool activeState)
		{
			// SetActive is called only when the state actually changes.
			if (gameObject && gameObject.activeSelf != activeState)
			{
				gameObject.SetActive(activeState);
			}
		}

		public static void SetGameObjectActive(this Transform transform, bool activeState)
		{
			if (transform != null && transform.gameObject != null)
			{
				SetGameObjectActive(transform.gameObject, activeState);
			}
		}

		public static void SetBehaviourEnabled(this Behaviour behaviour, bool enabled)
		{
			if (behaviour != null)
			{
				behaviour.enabled = enabled;
			}
		}

		#endregion

		#region Resource Utilities

		public static Object CacheResource(string path)
		{
			Object resource = Resources.Load(path);

			// Add this item to the cache
			CachedResources.Add(path, resource);

			return resource;
		}

		public static T GetCachedResource<T>(string path, bool cacheResource = true) where T : Object
		{
			Object resource;

			// A hit counts only if the stored object is a T. A cached null or an object of another
			// type falls through to a fresh typed load.
			if (CachedResources.TryGetValue(path, out resource) && resource is T)
			{
				return resource as T;
			}

			if (cacheResource)
			{
				T typedResource = Resources.Load<T>(path);
				// The indexer is used rather than Add, so an entry of the wrong type is
				// overwritten instead of throwing.
				CachedResources[path] = typedResource;
				return typedResource;
			}

			// With caching off, the cache is still read but never written.
			return Resources.Load<T>(path);
		}

		public static GameObject InstantiateResource(string path, bool cacheResource = false)
		{
			// With cacheResource false, an earlier cached entry is still used, but a fresh load is
			// not stored.
			Object baseReference = GetCachedResource<Object>(path, cacheResource);

			if (baseReference)
			{
				// The as-cast yields null when the asset isn't a GameObject, which leads to the
				// instantiate error below.
				GameObject instance = Object.Instantiate(baseReference) as GameObject;
				if (instance)
				{
					return instance;
				}
				else
				{
					Debug.LogError("Could not instantiate resource at path: " + path);
				}
			}
			else
			{
				Debug.LogError("Could not load resource at path: " + path);
			}

			return null;
		}

		public static GameObject InstantiateResource(this string path, Vector3 position, Quaternion rotation)
		{
			// Uses the default no-cache load, then sets the world position and rotation on the new
			// instance.
			GameObject resource = InstantiateResource(path);

			if (resource != null)
			{
				resource.transform.position = position;
				resource.transform.rotation = rotation;
			}

			return resource;
		}

		public static T InstantiateResource<T>(string path, Vector3 position, Quaternion rotation, bool cacheResource = false)
		{
			// Loads straight through Resources.Load and bypasses the cache entirely.
			Object baseReference = Resources.Load<Object>(path);
			GameObject newInstance = null;

			if (baseReference != null)
			{
				newInstance = Object.Instantiate(baseReference, position, rotation) as GameObject;
			}

			// Returns default(T) when loading or instantiating fails. GetComponent can still give
			// null if the prefab lacks T.
			return newInstance != null ? newInstance.GetComponent<T>() : default(T);
		}

		public static T InstantiateResource<T>(string path, bool cacheResource = false)
		{
			Object baseReference = GetCachedResource<Object>(path, cacheResource);

			if (baseReference)
			{
				GameObject instance = Object.Instantiate(baseReference) as GameObject;
				if (instance)
				{
					// Unlike a failed load, a missing component is not logged, and the instance
					// stays in the scene.
					T component = instance.GetComponent<T>();
					return component;
				}
				else
				{
					Debug.LogError("Could not instantiate resource at path: " + path);
				}
			}
			else
			{
				Debug.LogError("Could not load resource at path: " + path);
			}

			return default(T);
		}

        #endregion

        #region Object Utilities

		public static T GetComponentFromSceneObject<T>(string tag) where T : Component
		{
			// Returns the component from the first object found with this tag, or null when none
			// is tagged.
			GameObject obj = GameObject.FindGameObjectWithTag(tag);
			if (obj != null)
			{
				return obj.GetComponent<T>();
			}

			return null;
		}

		public static T2 GetComponentFromSceneObject<T, T2>() where T : Component where T2 : Component
		{
			// Finds a loaded object of type T, then reads T2 from that same GameObject.
			T componentHolder = Object.FindObjectOfType<T>();

			if (componentHolder != null)
			{
				return componentHolder.GetComponent<T2>();
			}

			return null;
		}

		#endregion
	}
}
