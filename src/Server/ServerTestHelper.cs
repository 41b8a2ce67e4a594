/*
 * Each frame, tints the object's child renderer by its network role. A local player with authority
 * is cyan, a local player alone is magenta, authority alone is blue, and anything else is white.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ServerTestHelper : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
        
    }
	
	// Update is called once per frame
	void Update ()
    {        
        // Needs a NetworkIdentity on this same object; it is looked up again on every frame rather
        // than cached.
        NetworkIdentity networkIdentity = GetComponent<NetworkIdentity> ();
        Color newColor = Color.white;
        if (networkIdentity.isLocalPlayer && networkIdentity.hasAuthority)
        {
            newColor = Color.cyan;
        }
        else if (networkIdentity.isLocalPlayer)
        {
            newColor = Color.magenta;
        }
        else if (networkIdentity.hasAuthority)
        {
            newColor = Color.blue;
        }

        // Reading .material gives this renderer its own material instance, so other objects
        // sharing the material keep their color.
        GetComponentInChildren<Renderer> ().material.color = newColor;
    }
}
