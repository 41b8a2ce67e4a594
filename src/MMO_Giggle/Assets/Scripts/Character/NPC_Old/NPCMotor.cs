using DraroZo.Avatar.Utils;
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public class NPCMotor : NetworkedAvatarMonoBehaviour
    {
        [SerializeField]
        private string _walkParameterName = "walk";
        [SerializeField]
        private NavMeshAgent _agent;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private float _rotationSpeed = 3f;
        [SerializeField]
        private float _runSpeed;

        private float _defaultSpeed;
        [SyncVar]
        private Vector3 _currentDestination;
        [SyncVar]
        private Vector3 _currentPosition;
        [SyncVar]
        private Quaternion _currentRotation;
        [SyncVar(hook = "OnOverrideRotationChanged")]
        private bool _overrideRotation;
        public NPCRoamingArea roamingArea;

        #region Getters & Setters

        public float RunSpeed
        {
            get { return _runSpeed; }
        }

        public float RotationSpeed { get { return _rotationSpeed; } }

        public Vector3 CurrentDestination { get { return _currentDestination; } }
        public bool OverrideRotation { get { return _overrideRotation; } }

        private bool _isMoving
        {
            get
            {
                return _agent != null && _agent.velocity.sqrMagnitude > 0.3f;
            }
        }

        #endregion

        #region MonoBehaviours & NetworkedAvatarMonoBehaviour

        private void Awake()
        {
            if (_agent == null)
            {
                _agent = GetComponentInChildren<NavMeshAgent>();
            }

            if(_agent != null)
            {
                _defaultSpeed = _agent.speed;
            }

            if (_animator == null)
            {
                _animator = GetComponentInChildren<Animator>();
            }
        }

        protected override void SetupAsClient(bool localClientReady)
        {
            if(_agent != null)
            {
                _agent.Warp(_currentPosition);
                _agent.SetDestination(_currentDestination);
            }

            transform.rotation = _currentRotation;
            OnOverrideRotationChanged(_overrideRotation);
        }

        protected override void SetupAsLocalClient()
        {
        }

        protected override void SetupAsServer()
        {
            if(roamingArea != null && !roamingArea.PositionValid(transform.position))
            {
                transform.position = roamingArea.RoamingArea.ClosestPoint(transform.position);
            }

            _currentPosition = transform.position;
            _currentDestination = transform.position;
            _currentRotation = transform.rotation;
            _overrideRotation = false;
        }

        protected override void OnClientUpdate()
        {
            if (_agent != null && _agent.destination != _currentDestination)
            {
                HandleRpcSetDestination(_currentDestination, _agent.speed);
            }

            AnimatorUtils.SetBool(_animator, _walkParameterName, _isMoving);

            bool rotationOverride = _overrideRotation && !_isMoving;
            if(_agent != null)
            {
                _agent.updateRotation = !rotationOverride;
            }
            if(rotationOverride)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, _currentRotation, _rotationSpeed * Time.deltaTime);
            }
        }

        protected override void OnServerUpdate()
        {
            AnimatorUtils.SetBool(_animator, _walkParameterName, _isMoving);

            //sync movement changes to the client
            if (transform.position != _currentPosition)
            {
                _currentPosition = transform.position;
            }

            if(transform.rotation != _currentRotation)
            {
                _currentRotation = transform.rotation;
            }
        }

        #endregion

        #region Server Side Movement

        //stops movement
        public void Stop()
        {
            if (!isServer)
            {
                return;
            }

            if(_agent != null && _agent.hasPath)
            {
                SetDestination(transform.position);
            }
        }

        //resumes movement based on the stored destiation
        public void Resume()
        {
            if (!isServer)
            {
                return;
            }

            //ensures that the character is within the bounds of the roaming area if needed
            if(roamingArea != null && !roamingArea.PositionValid(_currentDestination))
            {
                _currentDestination = roamingArea.RoamingArea.ClosestPoint(_currentDestination);
            }

            if(transform.position == _currentDestination)
            {
                return;
            }

            if (_agent != null)
            {
                RpcSetDestination(_currentDestination, _agent.speed);
                HandleRpcSetDestination(_currentDestination, _agent.speed);
            }
        }

        public void WarpTo(Vector3 destination)
        {
            if (!isServer)
            {
                return;
            }

            if (roamingArea != null && !roamingArea.PositionValid(destination))
            {
                destination = roamingArea.RoamingArea.ClosestPoint(destination);
            }

            if (destination != _currentDestination)
            {
                _currentDestination = destination;
                _currentPosition = destination;
                RpcWarpTo(destination);
                HandleRpcWarpTo(destination);

            }
        }

        public void SetDestination(Vector3 destination, float speedOverride)
        {
            //destination override should only be set on the server
            if (!isServer)
            {
                return;
            }

            //ensures that the character is within the bounds of the roaming area if needed
            if(roamingArea != null && !roamingArea.PositionValid(destination))
            {
                //if the position was invalid, we'll try to set the destination by reflecting the destination about the current position
                Vector3 reversedDestination = _currentPosition - (destination - _currentPosition);
                destination = roamingArea.RoamingArea.ClosestPoint(reversedDestination);
            }

            if (_agent != null)
            {
                RpcSetDestination(destination, speedOverride);
                HandleRpcSetDestination(destination, speedOverride);
                _currentDestination = destination;
            }
        }

        public void SetDestination(Vector3 destination)
        {
            //destination override should only be set on the server
            if (!isServer)
            {
                return;
            }

            //ensures that the character is within the bounds of the roaming area if needed
            if (roamingArea != null && !roamingArea.PositionValid(destination))
            {
                //if the position was invalid, we'll try to set the destination by reflecting the destination about the current position
                Vector3 reversedDestination = _currentPosition - (destination - _currentPosition);
                destination = roamingArea.RoamingArea.ClosestPoint(reversedDestination);
            }

            if (_agent != null && destination != _currentDestination)
            {
                if (_defaultSpeed > 0)
                {
                    _agent.speed = _defaultSpeed;
                }

                RpcSetDestination(destination, _agent.speed);
                HandleRpcSetDestination(destination, _agent.speed);
                _currentDestination = destination;
            }
        }

        public void SetRandomDestination(Vector3 center, float minRange, float maxRange)
        {
            //destination override should only be set on the server
            if (!isServer)
            {
                return;
            }

            Vector3 direction = UnityEngine.Random.insideUnitSphere * UnityEngine.Random.Range(minRange, maxRange);
            Vector3 destination = center + new Vector3(direction.x, 0, direction.z);

            //no tile map controller, can't do tile occupation checks
            if(_tileMapController == null)
            {
                SetDestination(destination);
                return;
            }

            //attempts a maximum of 128 tries
            int retryLimit = 128;
            bool foundValidDestination = false;
            while(!foundValidDestination && retryLimit > 0)
            {
                direction = UnityEngine.Random.insideUnitSphere * UnityEngine.Random.Range(minRange, maxRange);
                destination = center + new Vector3(direction.x, 0, direction.z);

                NavMeshHit hit;
                TileData tileAtDestination = _tileMapController.GetTileAt(ref destination);

                //only go to a position if the tile is unoccupied and the destination is still somewhere on the tilemap
                if (tileAtDestination != null && !tileAtDestination.TileOccupied)
                {
                    if (NavMesh.SamplePosition(destination, out hit, 2, 1))
                    {
                        destination = hit.position;
                        foundValidDestination = true;
                        continue;
                    }
                    else
                    {
                        //this position is out of bounds, push the center away from the destination point and try again
                        center = center + (center - destination).normalized;
                    }
                }
                --retryLimit;
            }

            SetDestination(destination);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Checks to see if the target destionation is within a given range of the current NPC
        /// </summary>
        public bool IsTargetInRange(float range)
        {
            if(_agent == null)
            {
                return false;
            }
            return Vector3.SqrMagnitude(transform.position - _currentDestination) < range * range;
        }

        public bool HasPath()
        {
            return _agent != null && _agent.hasPath;
        }

        private void OnOverrideRotationChanged(bool overrideRotation)
        {
            _overrideRotation = overrideRotation;
            if(_agent != null)
            {
                _agent.updateRotation = !_overrideRotation;
            }
        }

        #endregion

        #region RPC Methods

        [ClientRpc]
        private void RpcSetDestination(Vector3 destination, float speed)
        {
            HandleRpcSetDestination(destination, speed);
        }

        [ClientRpc]
        private void RpcWarpTo(Vector3 destination)
        {
            HandleRpcWarpTo(destination);
        }

        /// <summary>
        /// Sets the NPC's destination
        /// Meant to be used with RpcSetDestination to sync 
        /// position changes across all the connected clients as well as the server
        /// </summary>
        private void HandleRpcSetDestination(Vector3 destination, float speed)
        {
            if (_agent != null)
            {
                _agent.SetDestination(destination);
                _agent.speed = speed;
            }
        }

        private void HandleRpcWarpTo(Vector3 destination)
        {
            if (_agent != null)
            {
                _agent.Warp(destination);
                _agent.destination = destination;
            }
        }

        #endregion
    }
}
