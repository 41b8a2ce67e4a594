/*
 * Holds per-enemy movement and attack tuning values, keyed by Id.
 */
namespace DraroZo.Avatar
{
	public class EnemyConfigTuple
	{
		public int Id;
		public float IdleSpeed;
		public float AttackSpeed;
		public float AttackDistance;
		public float ForgetDistance;
		public float AttackCooldownTime;
	}
}
