/*
 * Generic pair of an int key and an int value, used by several configuration types in this code.
 */
using Newtonsoft.Json;



namespace DraroZo.Avatar
{
	public class KeyValueTuple
	{
		public int Key;
		public int Value;
	}
}
