/*
 * Defines a minion wave by level and delay, plus a list of key/value pairs for its minions.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar
{
	public class MinionWaveConfigData : BaseConfigData
	{
		public int Level;
		public int Delay;
		public List<KeyValueTuple> Minions;
	}
}
