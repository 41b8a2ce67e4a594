/*
 * Holds player battle tuning: starting health plus projectile and pause settings.
 */
namespace DraroZo.Avatar
{
	public class PlayerBattleConfigTuple
	{
		public int InitialHealth;
		public float ProjectileSpeed;
		public float ProjectileDistance;
		public float AttackPause;
		public float DamagePause;
	}
}
