/*
 * Lists a battle wave's enemies together with the enemy configuration id they use.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace DraroZo.Avatar
{
	public class BattleWaveTuple
	{
		public int EnemyConfigId;
		public List<BattleEnemyTuple> Enemies;
	}
}
