using UnityEngine;
using UnityEngine.AI;

public class CameraZoom : MonoBehaviour
{
    public Camera renderCamera;
    private NavMeshAgent agent;
    // Start is called before the first frame update
    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    // Update is called once per frame
    void Update()
    {
        float speed = 0;
        speed = Vector3.Project(agent.desiredVelocity, transform.forward).magnitude;
        renderCamera.fieldOfView = 35 + (speed * 5);
    }
}
