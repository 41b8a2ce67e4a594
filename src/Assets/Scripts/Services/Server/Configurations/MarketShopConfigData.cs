/*
 * Names a market shop and lists the sales it offers.
 */
using DraroZo.Avatar;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{

	public class MarketShopConfigData : BaseConfigData
	{
		public string Name;
		public List<MarketSaleTuple> Sales;
	}
}
