/*
 * Splits a list of items into parallel id and value arrays of equal length; a null list yields two
 * empty arrays.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar.Utils
{
	public static class ConversionUtils
	{
		public static void ConvertItemListToIntArrays(List<ItemTuple> items, out int[] ids, out int[] values)
		{
			int itemCount = items != null ? items.Count : 0;
			ids = new int[itemCount];
			values = new int[itemCount];

			for (int i = 0; i < itemCount; i++)
			{
				ids[i] = items[i].Id;
				values[i] = items[i].Value;
			}
		}
	}
}
