/*
 * Lists five buff kinds with fixed integer values 0 to 4.
 */
namespace DalbeVel.Cards
{
    public enum LootRunnerBuffType
    {
        MoveSpeed = 0,
        Damage = 1,
        AttackSpeed = 2,
        BulletSpeed = 3,
        Ammo = 4
    }
}
