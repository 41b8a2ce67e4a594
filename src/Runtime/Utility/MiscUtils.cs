/*
 * Linearly remaps a value from one range into another, with float and int overloads.
 */
using DraroZo.Avatar.Utils;
using Logg = UnityEngine.Debug;

namespace DraroZo.Avatar
{
	public static class MathUtils
	{
		public static float TransposeRange(float value, float oldMin, float oldMax, float newMin, float newMax)
		{
			return (value - oldMin) * (newMax - newMin) / (oldMax - oldMin) + newMin;
		}
		
		public static int TransposeRange(int value, int oldMin, int oldMax, int newMin, int newMax)
		{
			// Integer division truncates toward zero, so 1 from 0..3 into 0..10 gives 10/3 = 3.
			return (value - oldMin) * (newMax - newMin) / (oldMax - oldMin) + newMin;
		}
	}
}
