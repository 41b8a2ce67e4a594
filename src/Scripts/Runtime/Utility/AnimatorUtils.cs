/*
 * Null- and parameter-checked wrappers around Unity Animator calls. AnimatorHasParameter reads an
 * animator's parameter list once and caches the names in a static dictionary keyed by that
 * animator. The setters and GetBool consult it and do nothing, or return false, when the parameter
 * is absent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar.Utils
{
	public static class AnimatorUtils
	{
		// Stores a lookup as to whether an animator has a certain parameter, to avoid per-frame checks
		private static Dictionary<Animator, HashSet<string>> _animatorParameterExistsLookup =
			new Dictionary<Animator, HashSet<string>>(64);
		
		/// <summary>
		/// Null or inactive animators report false and are not cached, so their parameters are read
		/// later once they are active.
		/// </summary>
		public static bool AnimatorHasParameter(this Animator animator, string parameterName)
		{
			if (animator == null ||
				!animator.isActiveAndEnabled)
			{
				return false;
			}

			HashSet<string> cachedParameterNames;
			if (_animatorParameterExistsLookup.TryGetValue(animator, out cachedParameterNames))
			{ 
				return cachedParameterNames.Contains(parameterName);
			}

			cachedParameterNames = new HashSet<string>();

			bool result = false;
			AnimatorControllerParameter[] parameters = animator.parameters;
			foreach(AnimatorControllerParameter parameter in parameters)
			{
				cachedParameterNames.Add(parameter.name);
				if (parameter.name == parameterName)
				{
					result = true;
				}
			}

			// The full name set is stored, not just this result, so a later query for any other
			// parameter of the same animator also hits the cache.
			_animatorParameterExistsLookup[animator] = cachedParameterNames;

			return result;
		}

		/// <summary>
		/// An instance method with a matching signature wins over an extension, so
		/// animator.SetBool(name, value) calls Unity directly; reaching this check needs
		/// AnimatorUtils.SetBool(animator, name, value). The same holds for GetBool, SetTrigger and
		/// SetFloat.
		/// </summary>
		public static void SetBool(this Animator animator, string parameterName, bool value)
		{
			if (animator == null ||
				!AnimatorHasParameter(animator, parameterName))
			{
				return;
			}

			// Writing only on change skips a redundant set when the value already matches.
			if (animator.GetBool(parameterName) != value)
			{
				animator.SetBool(parameterName, value);
			}
		}

		public static bool GetBool(this Animator animator, string parameterName)
		{
			if (animator == null ||
				!AnimatorHasParameter(animator, parameterName))
			{
				return false;
			}

			return animator.GetBool(parameterName);
		}

		public static void SetTrigger(this Animator animator, string parameterName)
		{
			if (animator == null ||
				parameterName == string.Empty ||
				!AnimatorHasParameter(animator, parameterName))
			{
				return;
			}

			animator.SetTrigger(parameterName);
		}

		public static void SetInt(this Animator animator, string parameterName, int value)
		{
			if (animator == null ||
				!AnimatorHasParameter(animator, parameterName))
			{
				return;
			}

			animator.SetInteger(parameterName, value);
		}

		public static void SetFloat(this Animator animator, string parameterName, float value)
		{
			if (animator == null ||
				!AnimatorHasParameter(animator, parameterName))
			{
				return;
			}

			animator.SetFloat(parameterName, value);
		}

		/// <summary>
		/// No parameter check here; an empty name is skipped and the layer and normalized time
		/// defaults go to Animator.Play unchanged.
		/// </summary>
		public static void PlayState(this Animator animator, string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (animator == null ||
				stateName == string.Empty)
			{
				return;
			}

			animator.Play(stateName, layer, normalizedTime);
		}

		public static void UpdateAnimator(this Animator animator, float deltaTime = 0f)
		{
			if (animator == null)
			{
				return;
			}

			animator.Update(deltaTime);
		}
	}
}
