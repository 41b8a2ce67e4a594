/*
 * Drives a playground character. Awake asks an RtsCamera in the scene to follow it, adds a
 * PlaygroundAnimatorHandler if none exists and gives it the animator, sets the NavMeshAgent's
 * destination to the character's own position, and turns the character to face the camera. Each
 * frame, while waypoint following is on, it steers the agent around the waypoints in a loop. When
 * following is switched off, the character jumps back to the first waypoint. UpdateCustomization
 * swaps original meshes for instantiated customized copies and destroys the previous copies first.
 */
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

namespace DraroZo.Playground {
	public class PlaygroundCharacter : MonoBehaviour {
		[System.Serializable]
		public class CustomizationData {
			public GameObject OriginalMesh;
			public GameObject CustomizedMesh;
		}


		[SerializeField]
		private CustomizationData[] _customizations;
		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private UnityEngine.AI.NavMeshAgent _agent;
		[SerializeField]
		private List<Transform> _waypoints;
		[SerializeField]
		private bool _followWaypoints;

		private List<GameObject> _currentCustomizations;
		/// <summary>
		/// Holds last frame's _followWaypoints so Update can tell when following was just turned on
		/// or off.
		/// </summary>
		private bool _wasFollowingWaypoints;
		private int _currentWaypointIndex;
		private RtsCamera _rtsCam;


		private void Awake() {
			_rtsCam = FindObjectOfType<RtsCamera>();
			if (_rtsCam != null) {
				_rtsCam.Follow(gameObject, true);
			}

			PlaygroundAnimatorHandler animationHandler = GetComponent<PlaygroundAnimatorHandler>();
			if (animationHandler == null) {
				animationHandler = gameObject.AddComponent<PlaygroundAnimatorHandler>();
			}
			animationHandler.SetAnimator(_animator);

			if (_waypoints == null) {
				_waypoints = new List<Transform>();
			}
			MoveTo(transform.position);
			_wasFollowingWaypoints = false;
			_currentWaypointIndex = 0;
			if (_rtsCam != null) {
				Vector3 lookingAtPosition = _rtsCam.transform.position;
				// Setting y to the character's height keeps the rotation around the vertical axis
				// only.
				lookingAtPosition.y = transform.position.y;
				transform.rotation = Quaternion.LookRotation(lookingAtPosition - transform.position);
			}
		}

		private void Update() {
			if (_followWaypoints) {
				// On the first frame of following, the agent heads to the current waypoint; later
				// frames retarget only on arrival.
				if (!_wasFollowingWaypoints) {
					MoveTo(_waypoints[_currentWaypointIndex].position);
				}
				if(Vector3.Distance(_waypoints[_currentWaypointIndex].position, transform.position) <= 0.25f) {
					// Wraps around, e.g. with 3 waypoints index 2 goes to 0, so the route loops.
					_currentWaypointIndex = (_currentWaypointIndex + 1) % _waypoints.Count;
					MoveTo(_waypoints[_currentWaypointIndex].position);
				}
			} else if (_wasFollowingWaypoints) {
				// Teleports instead of walking back, then points the agent at that spot to replace
				// any leftover route destination.
				transform.position = _waypoints[0].position;
				MoveTo(transform.position);
				_currentWaypointIndex = 0;
				if(_rtsCam != null) {
					Vector3 lookingAtPosition = _rtsCam.transform.position;
					lookingAtPosition.y = transform.position.y;
					transform.rotation = Quaternion.LookRotation(lookingAtPosition - transform.position);
				}
			}
			_wasFollowingWaypoints = _followWaypoints;
		}

		public void UpdateCustomization() {
			if(_currentCustomizations == null) {
				_currentCustomizations = new List<GameObject>();
			}

			// Destroying earlier instances first keeps repeated calls from stacking copies.
			foreach(var customization in _currentCustomizations) {
				DestroyImmediate(customization);
			}
			_currentCustomizations.Clear();

			foreach(var customization in _customizations) {
				if(customization.OriginalMesh == null) {
					continue;
				}

				bool hasCustomizedMesh = customization.CustomizedMesh != null;
				// The original stays visible only when no customized mesh is set.
				customization.OriginalMesh.SetActive(!hasCustomizedMesh);

				if(hasCustomizedMesh) {
					GameObject customizationInstance = Instantiate(customization.CustomizedMesh);
					// Taking the original's parent and local pose puts the copy in its place.
					customizationInstance.transform.SetParent(customization.OriginalMesh.transform.parent);
					customizationInstance.transform.localPosition = customization.OriginalMesh.transform.localPosition;
					customizationInstance.transform.localRotation = customization.OriginalMesh.transform.localRotation;
					_currentCustomizations.Add(customizationInstance);
				}
			}
		}

		private void MoveTo(Vector3 position) {
			if (_agent != null) {
				_agent.SetDestination(position);
			}
		}
	}
}
