// Stand-in for the game ROUNDS: DamageOverTime, which deals a hit's damage in ticks over some seconds.
using System.Collections;
using UnityEngine;

public class DamageOverTime : MonoBehaviour
{
    private HealthHandler health;

    private void Awake()
    {
        health = GetComponent<HealthHandler>();
    }

    public void TakeDamageOverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        StartCoroutine(DoDamageOverTime(damage, position, time, interval, color, damagingWeapon, damagingPlayer, lethal));
    }

    private IEnumerator DoDamageOverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, GameObject damagingWeapon, Player damagingPlayer, bool lethal)
    {
        int ticks = Mathf.Max(1, Mathf.RoundToInt(time / interval));
        Vector2 tick = damage / ticks;
        for (int i = 0; i < ticks; i++)
        {
            health.DoDamage(tick, position, color, damagingWeapon, damagingPlayer, true, lethal, true);
            yield return new WaitForSeconds(interval);
        }
    }
}
