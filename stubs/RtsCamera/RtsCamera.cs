// Stand-in for the RTS camera-rig asset (global component RtsCamera): keeps its settings and, each LateUpdate, moves toward its
// follow target (a lerp by MoveDampening; 0 holds the camera still) and places its transform Distance away from the look-at point,
// turned by Rotation around the vertical axis and tilted down by Tilt, looking at it. Distance and Tilt are kept within their limits
// there, as the asset does.
using UnityEngine;

public class RtsCamera : MonoBehaviour
{
    public float Distance = 16f;
    public float MinDistance = 4f;
    public float MaxDistance = 64f;
    public float Rotation;
    public float Tilt = 45f;
    public float MinTilt = 30f;
    public float MaxTilt = 85f;
    public float MoveDampening = 5f;

    private Vector3 _lookAt;
    private Vector3 _currentLookAt;

    public Transform FollowTarget { get; private set; }

    public void Follow(GameObject target, bool snap)
    {
        Follow(target != null ? target.transform : null, snap);
    }

    public void Follow(Transform target, bool snap)
    {
        FollowTarget = target;
        if (target != null)
        {
            _lookAt = target.position;
            if (snap)
            {
                _currentLookAt = _lookAt;
                PlaceCamera();
            }
        }
    }

    private void LateUpdate()
    {
        if (FollowTarget != null)
        {
            _lookAt = FollowTarget.position;
        }
        _currentLookAt = Vector3.Lerp(_currentLookAt, _lookAt, Mathf.Clamp01(Time.deltaTime * MoveDampening));
        PlaceCamera();
    }

    private void PlaceCamera()
    {
        Distance = Mathf.Clamp(Distance, MinDistance, Mathf.Max(MinDistance, MaxDistance));
        Tilt = Mathf.Clamp(Tilt, MinTilt, Mathf.Max(MinTilt, MaxTilt));
        Quaternion orientation = Quaternion.Euler(Tilt, Rotation, 0f);
        transform.position = _currentLookAt + orientation * new Vector3(0f, 0f, -Distance);
        transform.rotation = orientation;
    }
}
