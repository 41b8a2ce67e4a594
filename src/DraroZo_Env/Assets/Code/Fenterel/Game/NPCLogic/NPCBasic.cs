using UnityEngine;

public class NPCBasic : MonoBehaviour
{
    public GameObject watchObject;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (watchObject != null)
        {
            gameObject.transform.LookAt(watchObject.transform);
        }
    }
}
