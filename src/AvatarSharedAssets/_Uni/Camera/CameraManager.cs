/*
 * Drives an RTS-style camera: it turns zoom and drag input into distance, tilt and scroll offsets,
 * pans to or follows a focus target, and converts between screen points, the view rect and world
 * positions on a horizontal plane. Most movement goes through the scrolling handler's
 * PanToPosition or AddOffset, with screen points projected by ScreenPointToWorldPositionAtHeight
 * at the follow target's height. The public methods that change distance call HandleCameraTilt
 * afterwards, so tilt tracks zoom. Update re-sorts renderers every five seconds, rebuilds the
 * world-position buffer and raises ScreenResized when the screen size changes, and keeps panning
 * to the focus target. When a world-position shader is assigned, OnRenderImage fills that buffer
 * each frame and publishes it globally.
 */
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
	[RequireComponent(typeof(RtsCamera))]
	[RequireComponent(typeof(CameraRectSizeHandler))]
	[RequireComponent(typeof(Camera))]
	public class CameraManager : AvatarMonoBehaviour
	{
		public delegate void CameraEventHandler(Camera mainCamera);
		/// <summary>
		/// Static, so listeners subscribe without a manager reference; it is raised with this
		/// camera after the world-position buffer has been rebuilt for the new size.
		/// </summary>
		public static event CameraEventHandler ScreenResized;
		
		#region Properties
		
		[SerializeField]
		[Header("Object References")]
		private Camera _camera;
		/// <summary>
		/// The cached component is looked up on first access, so the getter works even before Awake
		/// has run.
		/// </summary>
		public Camera Camera
		{
			get
			{
				if (_camera == null)
				{
					_camera = GetComponent<Camera>();
				}
				return _camera;
			}
		}
		
		private RtsCamera _rtsCameraReference;
		private RtsCamera _rtsCamera
		{
			get
			{
				if (_rtsCameraReference == null)
				{
					_rtsCameraReference = Camera.GetComponent<RtsCamera>();
				}
				return _rtsCameraReference;
			}
		}
		
		private CameraScrollingHandler _cameraScrollingReference;
		private CameraScrollingHandler _cameraScrolling
		{
			get
			{
				if (_cameraScrollingReference == null)
				{
					_cameraScrollingReference = GetComponent<CameraScrollingHandler>();
				}
				return _cameraScrollingReference;
			}
		}
		
		public Transform CameraAnchor { get { return _cameraScrolling.CameraFollowObject; } }

		private CameraRectSizeHandler _cameraRectSizeHandler;
		public CameraRectSizeHandler RectSizeHandler
		{
			get
			{
				if (_cameraRectSizeHandler == null)
				{
					_cameraRectSizeHandler = Camera.GetComponent<CameraRectSizeHandler>();
				}

				return _cameraRectSizeHandler;
			}
		}

		/// <summary>
		/// Set only through the PlayerChanged listener; the follow-the-player logic in
		/// HandlePanInput and FocusCameraOnClosestObjectOfType depends on it.
		/// </summary>
		private IPlayer _player;
		
		#endregion
		
		#region World Position Texture Generation Variables
		
		[Header("World Position Texture Generation")]
		[SerializeField]
		private Shader 					_worldPositionShader;
		private Material 				_worldPositionMaterial;

		private float 					_rendererUpdateTimer;
		private RenderTexture 			_worldPosBuffer;
		
		/// <summary>
		/// Cached screen size, compared against Screen in Update to detect resizes and used as the
		/// full-screen centre in CameraOffsetForCenteredWorldPosition.
		/// </summary>
		private SerializableVector2i 	_screenSize;
		
		#endregion
		
		#region Zoom Controls

		/// <summary>
		/// Used by PanCameraToViewPoints: the distance is the base plus the bounding-box diagonal
		/// times this factor.
		/// </summary>
		private float CAMERA_DISTANCE_VISIBILITY_FACTOR = 1f;
		private float CAMERA_BASE_FOCUS_DISTANCE = 20f;
		
		[SerializeField]
		[Header("Camera Zoom")]
		private float _defaultZoomDistance = 24;
		[SerializeField]
		private float _zoomSensitivity = 4f;

		#endregion

		#region Post Processing

		[Header("Post Processing")] 
		[SerializeField]
		private Behaviour[] _depthBasedPostProcessingBehaviours = new Behaviour[0];

		#endregion

		private Transform _focusTarget;

		/// <summary>
		/// Null until the first ApplyCameraProperties call, which then takes the clamp branch
		/// instead of remapping the distance.
		/// </summary>
		private CameraPropertiesTuple _currentCameraProperties;
		/// <summary>
		/// Distance at which tilt reaches MaxTilt; ApplyCameraProperties overwrites this default.
		/// </summary>
		private float _maxTiltDistance = 32;
		
		private void Awake()
		{
			if (_rtsCamera != null)
			{
				_rtsCamera.Distance = _defaultZoomDistance;
			}
			
			GenerateTargetBuffers();
			
			if (_worldPositionShader != null)
			{
				_worldPositionMaterial = new Material(_worldPositionShader);
			}

			_screenSize = new SerializableVector2i(Screen.width, Screen.height);
			
			RegisterEventListeners();
		}

		private void Update()
		{
			if (_rendererUpdateTimer <= 0)
			{
				// Renderers sharing one material get the same negative sorting order, so they are
				// grouped; those with renderQueue above 2400 all get 0. For example, a material
				// instance ID of 123456 gives 123456 % 10000 = 3456, so the order is -3456.
				Renderer[] allRenderers = Object.FindObjectsOfType<Renderer>();
				foreach (Renderer renderer in allRenderers)
				{
					if (renderer.sharedMaterial == null)
					{
						continue;
					}

					if (renderer.sharedMaterial.renderQueue > 2400)
					{
						renderer.sortingOrder = 0;
					}
					else
					{
						renderer.sortingOrder = -(renderer.sharedMaterial.GetInstanceID() % 10000);
					}
				}

				_rendererUpdateTimer = 5;
			}
			else
			{
				_rendererUpdateTimer -= Time.deltaTime;
			}

			// Runs each frame; HandleScreenResized refreshes _screenSize first, so it fires once
			// per size change.
			if (_screenSize.x != Screen.width || _screenSize.y != Screen.height)
			{
				HandleScreenResized();
			}

			if (_focusTarget != null)
			{
				// Percentage 1 with no smoothing snaps the camera onto the target every frame, so
				// a focused target is followed rigidly until the focus is cleared.
				PanCameraTowardsPoint(_focusTarget.position, 1, false);
			}
		}

		private void OnDestroy()
		{
			CleanupTargetBuffers();
			UnregisterEventListeners();
		}
		
		public void ApplyCameraProperties(CameraPropertiesTuple properties)
		{
			_rtsCamera.MinDistance = properties.MinDistance;
			_rtsCamera.MaxDistance = properties.MaxDistance;
			// Keeps the zoom at the same relative point of its range. For example, old range
			// 10..30 with distance 20 gives 0.5, which maps to 40 in a new range of 20..60.
			// Without a usable old range, the distance is only raised to the new minimum.
			if (_currentCameraProperties != null && _currentCameraProperties.MaxDistance != _currentCameraProperties.MinDistance)
			{
				float range = (_rtsCamera.Distance - _currentCameraProperties.MinDistance) / (_currentCameraProperties.MaxDistance - _currentCameraProperties.MinDistance);
				_rtsCamera.Distance = properties.MinDistance + range * (properties.MaxDistance - properties.MinDistance);
			}
			else
			{
				_rtsCamera.Distance = Mathf.Max(_rtsCamera.Distance, _rtsCamera.MinDistance);
			}
			
			_rtsCamera.MinTilt = properties.MinTilt;
			_rtsCamera.MaxTilt = properties.MaxTilt;
			_rtsCamera.Rotation = properties.Rotation;
			_maxTiltDistance = properties.MaxTiltDistance;
			
			_currentCameraProperties = properties;
			
			HandleCameraTilt();
		}

		public void HandleZoomInput(float deltaMag)
		{
			_rtsCamera.Distance += deltaMag * _zoomSensitivity;
			HandleCameraTilt();
		}

		/// <summary>
		/// Tilt rises linearly from MinTilt at MinDistance to MaxTilt at _maxTiltDistance and stays
		/// at MaxTilt beyond that. For example, with min distance 10, tilt distance 30 and tilt
		/// 20..60, a distance of 20 gives 10 * 40 / 20 + 20 = 40.
		/// </summary>
		private void HandleCameraTilt()
		{
			// normalizle distance amount from min->max and apply that ratio to the gradient between min and max tilt
			_rtsCamera.Tilt = (Mathf.Min(_rtsCamera.Distance, _maxTiltDistance) - _rtsCamera.MinDistance) * (_rtsCamera.MaxTilt - _rtsCamera.MinTilt) / (_maxTiltDistance - _rtsCamera.MinDistance) + _rtsCamera.MinTilt;
		}

		public void HandlePanInput(Vector2 lastFrameInput, Vector2 currentFrameInput)
		{
			if (_cameraScrolling == null || _rtsCamera == null || _rtsCamera.FollowTarget == null)
			{
				return;
			}

			// Both input points are projected onto the plane at the follow target's height; start
			// minus end moves the camera against the drag so the ground stays under the pointer.
			Vector3 start = ScreenPointToWorldPositionAtHeight(lastFrameInput, _rtsCamera.FollowTarget.position.y);
			Vector3 end = ScreenPointToWorldPositionAtHeight(currentFrameInput, _rtsCamera.FollowTarget.position.y);

			Vector3 offset = start - end;
			// Focus is kept only when it is the current player and the pointer has not moved; any
			// real drag, or any other focus, is dropped.
			if (_player == null || _focusTarget != _player.transform || Vector3.SqrMagnitude(offset) > 0)
			{
				_focusTarget = null;
			}
			
			// When CancelPanning returns true, the scroll target is first reset to the world point
			// under the view-rect centre, so the offset is applied from where the camera is now.
			if (_cameraScrolling.CancelPanning())
			{
				Vector3 centerWorldPoint = ScreenPointToWorldPositionAtHeight(RectSizeHandler.ScreenSpaceViewRect.center, _rtsCamera.FollowTarget.position.y);
				_cameraScrolling.PanToPosition(centerWorldPoint, false);
			}

			// The offset is kept horizontal so dragging never changes the camera height.
			offset.y = 0;
			_cameraScrolling.AddOffset(offset);
		}

		public void AddCameraOffsetTowards(Vector3 worldTarget, float distance)
		{
			Vector3 centerWorldPoint = ScreenPointToWorldPositionAtHeight(RectSizeHandler.ScreenSpaceViewRect.center, _rtsCamera.FollowTarget.position.y);
			Vector3 targetDiff = worldTarget - centerWorldPoint;
			targetDiff.y = 0;
			// Caps the step at distance. For example, a target 10 units away with distance 2 moves
			// the camera 2 units toward it, and a target 1 unit away moves it the full 1.
			targetDiff = targetDiff.normalized * Mathf.Min(targetDiff.magnitude, distance);

			_cameraScrolling.PanToPosition(_rtsCamera.FollowTarget.position + targetDiff, false);

			// Clears the focus so Update does not pull the camera back to the old target.
			ClearFocusTarget();
		}

		public void PanCameraTowardsPoint(Vector3 point, float percentage = 1, bool smooth = true)
		{
			if (_cameraScrolling == null || _rtsCamera == null || _rtsCamera.FollowTarget == null)
			{
				return;
			}
			
			Vector3 newPosition = CameraOffsetForCenteredWorldPosition(point);
			// Values below 1 blend from the world point currently at the view centre toward the
			// centred position; for example, 0.5 moves halfway.
			if (percentage < 1)
			{
				Vector3 screenCurcentWorldPoint = ScreenPointToWorldPositionAtHeight(RectSizeHandler.ScreenSpaceViewRect.center, _rtsCamera.FollowTarget.position.y);
				newPosition = Vector3.Lerp(screenCurcentWorldPoint, newPosition, percentage);
			}
			
			_cameraScrolling.PanToPosition(newPosition, smooth);
		}

		public void PanCameraToViewPoints(List<Vector3> points, bool smooth = false)
		{
			if (points == null || points.Count == 0)
			{
				return;
			}

			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			Vector3 center = Vector3.zero;
			
			for (int i = 0; i < points.Count; i++)
			{
				min = new Vector3(Mathf.Min(min.x, points[i].x), Mathf.Min(min.y, points[i].y), Mathf.Min(min.z, points[i].z));
				max = new Vector3(Mathf.Max(max.x, points[i].x), Mathf.Max(max.y, points[i].y), Mathf.Max(max.z, points[i].z));
				center += points[i];
			}

			center /= points.Count;
			
			// Diagonal of the axis-aligned bounding box. For example, points (0,0,0) and (6,0,8)
			// give a diagonal of 10 and a distance of 20 + 10 = 30.
			float diagonal = Mathf.Max(0, (max - min).magnitude);
			
			PanCameraTowardsPoint(center, 1, smooth);
			_rtsCamera.Distance = CAMERA_BASE_FOCUS_DISTANCE + diagonal * CAMERA_DISTANCE_VISIBILITY_FACTOR;
			HandleCameraTilt();
		}

		public void ScrollCameraTowardsScreenEdgePoint(Vector2 point, float speed, float edgeDistanceThreshold, int edgeSquareness = 2)
		{
			// The pointer is projected at the camera anchor's height; the camera scrolls by speed
			// times frame time only while that point lies outside the centre region set by
			// edgeDistanceThreshold.
			Vector3 worldPoint = ScreenPointToWorldPositionAtHeight(point, CameraAnchor.position.y);
			
			if(_cameraManager != null && !_cameraManager.WorldPositionWithinViewRectCenterRadius(worldPoint, edgeDistanceThreshold, edgeSquareness))
			{
				_cameraManager.AddCameraOffsetTowards(worldPoint, Time.deltaTime * speed);
			}
		}

		public void SetFocusTarget(Transform target)
		{
			// Setting the same target again does nothing, so repeated calls do not restart the
			// smooth pan.
			if (target == _focusTarget)
			{
				return;
			}

			_focusTarget = target;
			
			if (_focusTarget != null)
			{
				// The first pan is smoothed by the default argument; after that, Update keeps the
				// target centred without smoothing.
				PanCameraTowardsPoint(_focusTarget.position);
			}
		}

		public void ClearFocusTarget()
		{
			_focusTarget = null;
		}

		public void FocusCameraOnClosestObjectOfType<T>() where T : Component
		{
			if (_player == null)
			{
				return;
			}
			
			T[] objects = FindObjectsOfType<T>();
			Transform closestObject = null;
			float closestDistance = float.MaxValue;

			for (int i = 0; i < objects.Length; i++)
			{
				// Squared distances are enough for comparison; on a tie the first object found is
				// kept.
				float dist = Vector3.SqrMagnitude(objects[i].transform.position - _player.transform.position);
				if (dist < closestDistance)
				{
					closestDistance = dist;
					closestObject = objects[i].transform;
				}
			}
			
			if (closestObject != null)
			{
				SetFocusTarget(closestObject.transform);
			}
		}

		public Vector3 CameraOffsetForCenteredWorldPosition(Vector3 position)
		{
			// The view rect need not be centred on the screen, so the shift between the screen
			// centre and the view-rect centre, measured at the point's height, is added to make
			// the point land in the view-rect centre.
			return position + ScreenPointToWorldPositionAtHeight((Vector2)_screenSize * 0.5f, position.y) - ScreenPointToWorldPositionAtHeight(RectSizeHandler.ScreenSpaceViewRect.center, position.y);
		}
		
		public Vector3 ScreenPointToWorldPositionAtHeight(Vector2 point, float height)
		{
			// Finds where the ray meets the horizontal plane at height by scaling the direction so
			// its vertical part covers the height difference. For example, camera y 20, height 0
			// and direction y -0.5 give a factor of -20 / -0.5 = 40.
			float RayDistance = height - Camera.transform.position.y;
			// Returns the camera position when the camera is already at that height or the ray is
			// horizontal, which avoids dividing by zero.
			if (RayDistance == 0)
			{
				return Camera.transform.position;
			}

			Ray ray = Camera.ScreenPointToRay(point);
			if (ray.direction.y == 0)
			{
				return Camera.transform.position;
			}
			
			return ray.origin + ray.direction * (RayDistance / ray.direction.y);
		}

		public Vector2 WorldCoordinatesToNormalizedViewOffset(Vector3 worldPosition)
		{
			Vector2 screenPoint = Camera.WorldToScreenPoint(worldPosition);
			return ScreenCoordinatesToNormalizedViewOffset(screenPoint);
		}

		public Vector2 ScreenCoordinatesToNormalizedViewOffset(Vector2 screenPoint)
		{
			Rect screenRect = RectSizeHandler.ScreenSpaceViewRect;
			Vector2 offset = screenPoint - screenRect.center;
			// Maps the view rect to -1..1 on each axis, with 0 at the centre. For example, a point
			// 200 px right of centre in an 800 px wide rect gives x = 0.5.
			return new Vector2(2 * offset.x / screenRect.width, 2 * offset.y / screenRect.height);
		}

		public Vector2 ScreenSpaceDirectionTo(Vector2 screenOrigin, Vector3 worldTarget)
		{
			Vector3 dir = Camera.transform.InverseTransformDirection(worldTarget - ScreenPointToWorldPositionAtHeight(screenOrigin, worldTarget.y));
			// The direction is expressed in camera space, and the components are swapped so the
			// camera's forward axis becomes x and its right axis becomes y.
			return new Vector2(dir.z, dir.x);
		}
		
		public bool ScreenSpaceViewRectContainsWorldPosition(Vector3 worldPosition, out Vector2 screenPosition)
		{
			screenPosition = Camera.WorldToScreenPoint(worldPosition);
			return RectSizeHandler.ScreenSpaceViewRect.Contains(screenPosition); 
		}

		public bool WorldPositionWithinViewRectCenterRadius(Vector3 worldPosition, float centerDistance = 1, int squareness = 1)
		{
			Vector2 screenOffset = WorldCoordinatesToNormalizedViewOffset(worldPosition);

			// True only when both normalized axes lie inside centerDistance, so the region is a
			// rectangle; for example, 0.8 covers the inner 80 percent of each half-extent.
			return Mathf.Pow(Mathf.Abs(screenOffset.x), squareness) < Mathf.Pow(centerDistance, squareness) &&
			       Mathf.Pow(Mathf.Abs(screenOffset.y), squareness) < Mathf.Pow(centerDistance, squareness);
		}

		public Vector3 WorldScreenCenterOffsetToPosition(Vector3 position)
		{
			return position - ScreenPointToWorldPositionAtHeight(RectSizeHandler.ScreenSpaceViewRect.center, position.y);
		}

		private void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (_worldPositionMaterial != null)
			{
				Graphics.SetRenderTarget(_worldPosBuffer);
				// The buffer is discarded before it is redrawn; the Blit below draws into it
				// because it is the active render target.
				_worldPosBuffer.DiscardContents(true, true);
				
				Matrix4x4 worldToCameraMatrix = Camera.worldToCameraMatrix;
				Matrix4x4 gpuProjectionMatrix = GL.GetGPUProjectionMatrix(Camera.projectionMatrix, false);
				Matrix4x4 viewProjectionMatrix = gpuProjectionMatrix * worldToCameraMatrix;

				// The material receives the inverse GPU view-projection and the camera position;
				// the result is exposed to every shader as _WorldPositionTexture.
				_worldPositionMaterial.SetMatrix("_ViewProjInv", viewProjectionMatrix.inverse);
				_worldPositionMaterial.SetVector("_CameraPosition", Camera.transform.position);
			
				Graphics.Blit(source, _worldPositionMaterial);
				Shader.SetGlobalTexture("_WorldPositionTexture", _worldPosBuffer);
			}

			// The image itself passes through unchanged; only the side buffer is produced.
			Graphics.Blit(source, destination);
		}
		
		private void GenerateTargetBuffers()
		{
			CleanupTargetBuffers();
			
			// Sized to the camera's pixel size with float channels and no depth; called from Awake
			// and again after each resize.
			_worldPosBuffer = new RenderTexture(Camera.pixelWidth, Camera.pixelHeight, 0, RenderTextureFormat.ARGBFloat);
			
			_worldPosBuffer.Create();
		}
		
		private void CleanupTargetBuffers()
		{
			if (_worldPosBuffer != null)
			{
				Destroy(_worldPosBuffer);
			}
		}

		private void HandleScreenResized()
		{
			_screenSize = new SerializableVector2i(Screen.width, Screen.height);
			
			GenerateTargetBuffers();
			
			if (ScreenResized != null)
			{
				ScreenResized(Camera);
			}
		}
		
		/// <summary>
		/// Each listener is subscribed first and then given the current value when its source is
		/// present, so initial state is not missed.
		/// </summary>
		private void RegisterEventListeners()
		{
			QualitySettingsController.CurrentQualityChanged += OnCurrentQualityChanged;
			if (_qualitySettingsController)
			{
				OnCurrentQualityChanged(_qualitySettingsController.CurrentQualitySetting);
			}
			
			PlayerSpawner.PlayerChanged += OnPlayerChanged;
			if (_playerSpawner)
			{
				OnPlayerChanged(_playerSpawner.Player);
			}
		}

		/// <summary>
		/// The events are static, so they would keep calling a destroyed manager if it did not
		/// unsubscribe here.
		/// </summary>
		private void UnregisterEventListeners()
		{
			PlayerSpawner.PlayerChanged -= OnPlayerChanged;
			QualitySettingsController.CurrentQualityChanged -= OnCurrentQualityChanged;
		}

		private void OnCurrentQualityChanged(QualitySettingIdentifier setting)
		{
			// Only HIGH_SPEC turns on the depth texture and the depth-based post-processing
			// behaviours; every other setting turns all of them off.
			bool enableEffects = setting == QualitySettingIdentifier.HIGH_SPEC;
			
			Camera.depthTextureMode = enableEffects ? DepthTextureMode.Depth : DepthTextureMode.None;
			
			for (int i = 0; i < _depthBasedPostProcessingBehaviours.Length; ++i)
			{
				_depthBasedPostProcessingBehaviours[i].enabled = enableEffects;
			}
		}
		
		private void OnPlayerChanged(IPlayer player)
		{
			_player = player;
			
			// A null player leaves the current focus unchanged.
			if (_player != null)
			{
				SetFocusTarget(_player.transform);
			}
		}
	}
}
