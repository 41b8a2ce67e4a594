/*
 * Moves the RTS camera by moving a follow target that it keeps level and inside the tilemap
 * bounds. Start creates the target, makes the camera follow it, and subscribes to player changes
 * so the target jumps to each new player. PanToPosition can briefly override the camera's move
 * dampening with a curve that Update reads backwards until the timer runs out, and the base
 * dampening then returns. CancelPanning ends that early, and OnDestroy unsubscribes from the
 * static event.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	[RequireComponent(typeof(RtsCamera))]
	public class CameraScrollingHandler : AvatarMonoBehaviour
	{
		[SerializeField]
		private bool _snap = true;
		[SerializeField]
		private AnimationCurve _cameraSpeedOnFocus;

		private float _focusSpeedTimer;
		private float _baseMoveDampening;
		private RtsCamera _rtsCamera;
		private IPlayer _player;
		private Transform _cameraFollowObject;

		public Transform CameraFollowObject
		{
			get
			{
				return _cameraFollowObject;
			}
		}

		private void Start()
		{
			_rtsCamera = this.GetComponent<RtsCamera>();
			// Captured once so the curve scales the inspector value and Update can restore it.
			_baseMoveDampening = _rtsCamera.MoveDampening;
			_cameraFollowObject = new GameObject("RtsCameraFollowTarget").transform;
			_rtsCamera.Follow(_cameraFollowObject, _snap);
			PlayerSpawner.PlayerChanged += OnPlayerChanged;
			if (_playerSpawner != null)
			{
				// Applies the spawner's current player now instead of waiting for the next
				// PlayerChanged event.
				this.OnPlayerChanged(_playerSpawner.Player);
			}
		}
		private void Update()
		{
			if (_focusSpeedTimer > 0)
			{
				// The timer counts down from the last key's time, so the curve is read from end to
				// start; for example, base 2 and a curve value of 0.5 give dampening 1.
				_rtsCamera.MoveDampening = _baseMoveDampening * _cameraSpeedOnFocus.Evaluate(_focusSpeedTimer);
				_focusSpeedTimer -= Time.deltaTime;
			}
			else
			{
				_rtsCamera.MoveDampening = _baseMoveDampening;
			}
		}
		private void OnDestroy()
		{
			PlayerSpawner.PlayerChanged -= OnPlayerChanged;
		}

		public void AddOffset(Vector3 offset)
		{
			offset.y = 0;//Do not allow for vertical movement.
			this.SetFollowObjectPosition(_cameraFollowObject.position + offset);
		}
		public void PanToPosition(Vector3 position, bool smoothCameraSpeed = true)
		{
			this.SetFollowObjectPosition(position);
			if (smoothCameraSpeed && _cameraSpeedOnFocus.length > 0)
			{
				// With keys at 0 and 1.5 seconds the timer starts at 1.5; dampening is zero until
				// the next Update applies the curve.
				_focusSpeedTimer = _cameraSpeedOnFocus.keys[_cameraSpeedOnFocus.length - 1].time;
				_rtsCamera.MoveDampening = 0;
			}
		}
		private void SetFollowObjectPosition(Vector3 position)
		{
			position.y = _cameraFollowObject.position.y;//Preserve player height - The camera should not be clipping into anything anyway.
			_cameraFollowObject.position = position;
			if (_tileMapController == null)
			{
				return;
			}
			Rect tileMapWorldPositionRect = _tileMapController.TileMapWorldPositionRect;
			//Clamp the following object position between the rect of the tilemap and only on x and z (horizontal only axis)
			_cameraFollowObject.position = new Vector3(Mathf.Clamp(_cameraFollowObject.position.x, tileMapWorldPositionRect.x, tileMapWorldPositionRect.x + tileMapWorldPositionRect.width), _cameraFollowObject.position.y, Mathf.Clamp(_cameraFollowObject.position.z, tileMapWorldPositionRect.y, tileMapWorldPositionRect.y + tileMapWorldPositionRect.height));
		}
		///<summary>This function will cancel the panning via smooth camera animation if it is still ongoing</summary>
		public bool CancelPanning()
		{
			if (_focusSpeedTimer <= 0)
			{
				return false;
			}
			// Any non-positive value makes the next Update restore the base dampening.
			_focusSpeedTimer = -1;
			return true;
		}

		private void OnPlayerChanged(IPlayer player)
		{
			_player = player;
			if (_player != null && _cameraFollowObject != null)
			{
				_cameraFollowObject.position = _player.transform.position;
			}
		}
	}
}
