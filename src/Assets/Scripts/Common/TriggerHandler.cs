/*
 * An empty MonoBehaviour that adds no behaviour of its own to a GameObject.
 */
using UnityEngine;

public class TriggerHandler : MonoBehaviour {

}
