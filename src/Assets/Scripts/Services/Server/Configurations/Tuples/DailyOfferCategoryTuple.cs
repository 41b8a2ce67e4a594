/*
 * Associates an offer category id with a float offer factor.
 */
namespace DraroZo.Avatar
{
	public class DailyOfferCategoryTuple
	{
		public int CategoryId;
		public float OfferFactor;
	}
}
