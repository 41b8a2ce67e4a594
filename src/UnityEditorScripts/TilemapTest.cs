using UnityEngine;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Unity only attaches this component if the class name matches the file name.
	/// </summary>
	public class TilemapTest : MonoBehaviour
	{
		void Start () 
		{
			
		}
		
		// Update is called once per frame
		void Update () 
		{
			
		}
	}
}
