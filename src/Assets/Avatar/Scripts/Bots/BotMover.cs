/*
 * Drives a wandering NavMesh bot: each frame, once it is within 5 units of its destination it
 * picks a new random reachable point nearby. The child Animator's "walk" flag mirrors whether the
 * agent currently has a path.
 */
using UnityEngine;
using UnityEngine.AI;

public class BotMover : MonoBehaviour 
{
	private NavMeshAgent navAgent;
	private Animator cachedAnimator;

	private bool moving = true;

	private void Awake()
	{
		navAgent = GetComponent<NavMeshAgent>();
		cachedAnimator = gameObject.GetComponentInChildren<Animator>();
	}

	private void Update () 
	{
		if(moving)
		{
			float distToDest = Vector3.Distance(transform.position, navAgent.destination);
			if(distToDest < 5.0f)
			{
				GotoRandomDestination();
			}
		}

		if(navAgent.hasPath)
        {
			cachedAnimator.SetBool("walk", true);
		}
		else
        {
			cachedAnimator.SetBool("walk", false);
		}
	}

	public void GotoRandomDestination()
	{
		// look for random position
		float radiusToUse = 15.0f;
		Vector3 randomPoint = Random.insideUnitSphere * radiusToUse;
		randomPoint += transform.position; // Shift point around the current position
		NavMeshHit hit; // Finding nearest point in NavMesh
		// The random point can lie up to 15 units away in any direction, including vertically, so
		// it is snapped to the nearest NavMesh position within 15 units. Area mask 1 limits the
		// search to area index 0.
		NavMesh.SamplePosition(randomPoint, out hit, radiusToUse, 1);
		Vector3 finalPosition = hit.position;
		navAgent.destination = finalPosition; // Move to new random position
	}
}
