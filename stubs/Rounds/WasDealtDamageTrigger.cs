// Stand-in for the game ROUNDS: WasDealtDamageTrigger, a component on a player that acts when that player takes damage.
using UnityEngine;
using UnityEngine.Events;

public class WasDealtDamageTrigger : MonoBehaviour
{
    public UnityEvent triggerEvent = new UnityEvent();

    // Called (through CharacterStatModifiers.WasDealtDamage) on the damaged player's triggers when HealthHandler deals damage.
    public virtual void WasDealtDamage(Vector2 damage, bool selfDamage)
    {
        triggerEvent?.Invoke();
    }
}
