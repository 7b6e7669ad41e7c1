/*
 * Holds a static owner and explosion flag: SetExplosionContext sets both, and ClearContext resets
 * them to null and false.
 */
namespace DalbeVel.Cards
{
    public static class ExplosionDamageContext
    {
        public static Player CurrentOwner { get; private set; }

        public static bool IsExplosion { get; private set; }

        public static void SetExplosionContext(Player owner)
        {
            CurrentOwner = owner;
            IsExplosion = true;
        }

        public static void ClearContext()
        {
            CurrentOwner = null;
            IsExplosion = false;
        }
    }
}
