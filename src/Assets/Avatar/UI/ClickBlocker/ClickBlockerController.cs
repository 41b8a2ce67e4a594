/*
 * Keeps one blocking UI group per identifier visible while at least one Behaviour is registered
 * against that identifier, and passes clicks on the group's button to the registered callbacks.
 * Awake builds the identifier lookup from the serialized sets, hiding each group and binding its
 * button. RegisterClickBlockingBehaviour and UnregisterClickBlockingBehaviour change a set's
 * registrations and then recompute its visibility, so they need Awake to have run first.
 */
using DraroZo.Avatar.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
	public class ClickBlockerController : MonoBehaviour
	{
		/// <summary>
		/// Pairs a registered Behaviour with the callback to run when its group is clicked; the
		/// callback may be null.
		/// </summary>
		private class ClickBlockingBehaviour
		{
			public Behaviour Behaviour;

			public Action OnClickCallback;
		}

		[Serializable]
		private class ClickBlockerSet
		{
			public ClickBlockerIdentifier Id;

			public RectTransform ClickBlockerGroup;

			public Button Button;

			/// <summary>
			/// Keyed by Behaviour, so a Behaviour can register once per set but may register with
			/// several sets.
			/// </summary>
			public Dictionary<Behaviour, ClickBlockingBehaviour> ClickBlockingBehaviours;

			public ClickBlockerSet()
			{
				ClickBlockingBehaviours = new Dictionary<Behaviour, ClickBlockingBehaviour>();
			}
		}

		[SerializeField]
		private ClickBlockerSet[] _clickBlockerSets;

		private Dictionary<ClickBlockerIdentifier, ClickBlockerSet> _clickBlockerLookup;

		private void Awake()
		{
			if (_clickBlockerLookup == null)
			{
				_clickBlockerLookup = new Dictionary<ClickBlockerIdentifier, ClickBlockerSet>();
			}
			// An entry with a null group or an already-added Id is logged and left out of the
			// lookup, so later calls with that Id log that no set was found.
			for (int i = 0; i < _clickBlockerSets.Length; i++)
			{
				ClickBlockerSet set = _clickBlockerSets[i];
				if (set.ClickBlockerGroup == null)
				{
					Debug.LogErrorFormat("Null click blocker group reference for Id {0}", set.Id);
				}
				else if (_clickBlockerLookup.ContainsKey(set.Id))
				{
					Debug.LogErrorFormat("Duplicate click blocker reference for Id {0}", set.Id);
				}
				else
				{
					GameObjectUtils.SetGameObjectActive(set.ClickBlockerGroup, activeState: false);
					if (set.Button == null)
					{
						set.Button = set.ClickBlockerGroup.GetComponent<Button>();
					}
					// Clearing the listeners first means the button runs only this controller's
					// click handler.
					UIUtils.RemoveAllActions(set.Button);
					UIUtils.AddAction(set.Button, delegate
					{
						HandleClickBlockerClicked(set);
					});
					_clickBlockerLookup.Add(set.Id, set);
				}
			}
		}

		public void RegisterClickBlockingBehaviour(Behaviour behaviour, ClickBlockerIdentifier id, Action clickBlockerCallback = null)
		{
			// Unity's null check also treats destroyed Behaviours as null, so they are ignored
			// without a log.
			if (!(behaviour == null))
			{
				if (!_clickBlockerLookup.TryGetValue(id, out var blockerSet))
				{
					Debug.LogErrorFormat("No Click Blocker Set found for Id {0}", id);
				}
				else if (blockerSet.ClickBlockingBehaviours.ContainsKey(behaviour))
				{
					Debug.LogErrorFormat("Behaviour already registered for Click Blocker ID {0}", id);
				}
				else
				{
					blockerSet.ClickBlockingBehaviours[behaviour] = new ClickBlockingBehaviour
					{
						Behaviour = behaviour,
						OnClickCallback = clickBlockerCallback
					};
					HandleClickBlockerState(blockerSet);
				}
			}
		}

		public void UnregisterClickBlockingBehaviour(Behaviour behaviour, ClickBlockerIdentifier id)
		{
			if (!(behaviour == null))
			{
				if (!_clickBlockerLookup.TryGetValue(id, out var blockerSet))
				{
					Debug.LogErrorFormat("No Click Blocker Set found for Id {0}", id);
					return;
				}
				// Removing a Behaviour that was never registered does nothing, but visibility is
				// still recomputed.
				blockerSet.ClickBlockingBehaviours.Remove(behaviour);
				HandleClickBlockerState(blockerSet);
			}
		}

		private void HandleClickBlockerState(ClickBlockerSet set)
		{
			GameObjectUtils.SetGameObjectActive(set.ClickBlockerGroup, set.ClickBlockingBehaviours.Count > 0);
		}

		private void HandleClickBlockerClicked(ClickBlockerSet set)
		{
			// Callbacks are copied out before any runs, so a callback can register or unregister
			// Behaviours without the dictionary changing while it is being enumerated.
			List<Action> callbacks = new List<Action>(set.ClickBlockingBehaviours.Count);
			foreach (ClickBlockingBehaviour blockingBehaviour in set.ClickBlockingBehaviours.Values)
			{
				if (blockingBehaviour.OnClickCallback != null)
				{
					callbacks.Add(blockingBehaviour.OnClickCallback);
				}
			}
			for (int i = 0; i < callbacks.Count; i++)
			{
				callbacks[i]();
			}
		}
	}
}
