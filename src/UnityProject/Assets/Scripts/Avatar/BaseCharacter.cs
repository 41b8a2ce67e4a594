/*
 * Base for NavMeshAgent-driven characters. It finds its Animator and agent when they are not
 * assigned, sets the walk animation from agent speed each frame, and wraps agent movement so a
 * missing agent is ignored. Lifecycle methods are virtual so subclasses can extend them.
 */
using DraroZo.Avatar.Audio;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.AI;

namespace DraroZo.Avatar
{
	[RequireComponent(typeof(NavMeshAgent))]
	public abstract class BaseCharacter : AvatarMonoBehaviour
	{
		[SerializeField]
		protected NavMeshAgent _agent;
		public NavMeshAgent Agent
		{
			get
			{
				return _agent;
			}
		}
		[SerializeField]
		protected Animator _animator;
		public Animator Animator
		{
			get
			{
				return _animator;
			}
		}
		protected InteractableAudioHandler _audioHandler;

		protected virtual void Awake()
		{
			if (_animator == null)
			{
				_animator = this.GetComponentInChildren<Animator>();
			}
			if (_agent == null)
			{
				_agent = this.GetComponentInChildren<NavMeshAgent>();
			}
			_audioHandler = this.GetComponent<InteractableAudioHandler>();
		}
		protected virtual void Start() { }
		protected virtual void OnEnable() { }
		protected virtual void Update()
		{
			// walk is on when squared speed exceeds 0.3, about 0.55 units per second; for example
			// velocity (0.5, 0, 0.3) gives 0.34, so walk is true.
			AnimatorUtils.SetBool(_animator, "walk", _agent != null && _agent.velocity.sqrMagnitude > 0.3f);
		}
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }

		public virtual void MoveTo(Vector3 destination)
		{
			if (_agent != null)
			{
				_agent.SetDestination(destination);
			}
		}
		public virtual void StopMovement()
		{
			if (_agent != null)
			{
				_agent.ResetPath();
			}
		}
	}
}
