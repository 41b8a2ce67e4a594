/*
 * Wraps an optional Animator. SetAnimator snapshots its parameters with their defaults into
 * AnimationData, and the setters forward values to the animator, doing nothing while none is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Playground {
	[System.Serializable]
	public class PlaygroundAnimationData {
		public AnimatorControllerParameterType Type;
		public string ParameterName;
		public bool BoolValue;
		public int IntValue;
		public float FloatValue;
	}

	public class PlaygroundAnimatorHandler : MonoBehaviour {
		internal List<PlaygroundAnimationData> AnimationData;

		private Animator _animator;

		/// <summary>
		/// Replaces AnimationData with a new list on every call, one entry per animator parameter
		/// holding its type, name and default values; a null animator leaves the list empty. Later
		/// setter calls do not update these entries.
		/// </summary>
		public void SetAnimator(Animator animator) {
			_animator = animator;
			AnimationData = new List<PlaygroundAnimationData>();
			if (_animator != null) {
				foreach (AnimatorControllerParameter parameter in _animator.parameters) {
					AnimationData.Add(new PlaygroundAnimationData {
						Type = parameter.type,
						ParameterName = parameter.name,
						BoolValue = parameter.defaultBool,
						IntValue = parameter.defaultInt,
						FloatValue = parameter.defaultFloat
					});
				}
			}
		}

		public void Trigger(string parameterName) {
			if(_animator != null) {
				_animator.SetTrigger(parameterName);
			}
		}

		public void SetInt(string parameterName, int value) {
			if (_animator != null) {
				_animator.SetInteger(parameterName, value);
			}
		}

		public void SetFloat(string parameterName, float value) {
			if (_animator != null) {
				_animator.SetFloat(parameterName, value);
			}
		}

		public void SetBool(string parameterName, bool value) {
			if (_animator != null) {
				_animator.SetBool(parameterName, value);
			}
		}
	}
}
