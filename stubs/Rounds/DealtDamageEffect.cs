// Stand-in for the game ROUNDS: DealtDamageEffect, a component on a player that acts when that player deals damage.
using UnityEngine;

public abstract class DealtDamageEffect : MonoBehaviour
{
    // Called (through CharacterStatModifiers.DealtDamage) on the damaging player's effects when HealthHandler deals damage.
    public abstract void DealtDamage(Vector2 damage, bool selfDamage, Player damagedPlayer = null);
}
