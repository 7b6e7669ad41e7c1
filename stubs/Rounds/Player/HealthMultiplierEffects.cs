// Stand-in for the game ROUNDS: the vanilla card effects that scale a player's health while they are on (AbyssalCountdown, StatsAfterDealingDamage, StatsWhenFullHP).
using UnityEngine;

public abstract class HealthMultiplierEffect : MonoBehaviour
{
    protected CharacterData data;

    protected virtual void Awake()
    {
        data = GetComponentInParent<CharacterData>();
    }

    // Scales max and current health by the multiplier when turned on, and back when turned off.
    protected void Scale(float multiplier, bool on)
    {
        float m = on ? multiplier : 1f / multiplier;
        data.maxHealth *= m;
        data.health *= m;
        data.stats.WasUpdated();
    }
}

// After standing still for the countdown, the player turns abyssal: more health until it moves.
public class AbyssalCountdown : HealthMultiplierEffect
{
    public float countdown = 3f;
    public float hpMultiplier = 2f;

    private bool isAbyssalForm;
    private float counter;

    private void Update()
    {
        if (data == null || data.dead)
        {
            return;
        }
        bool still = data.playerVel.velocity.sqrMagnitude < 0.25f;
        counter = still ? counter + Time.deltaTime : 0f;
        if (!isAbyssalForm && counter >= countdown)
        {
            isAbyssalForm = true;
            Scale(hpMultiplier, true);
        }
        else if (isAbyssalForm && !still)
        {
            isAbyssalForm = false;
            Scale(hpMultiplier, false);
        }
    }
}

// For some seconds after dealing damage the player has more health.
public class StatsAfterDealingDamage : HealthMultiplierEffect
{
    public float duration = 3f;
    public float hpMultiplier = 1.5f;

    private bool isOn;
    private float timeLeft;

    private void Start()
    {
        if (data != null)
        {
            data.stats.DealtDamageAction += OnDealtDamage;
        }
    }

    private void OnDestroy()
    {
        if (data != null)
        {
            data.stats.DealtDamageAction -= OnDealtDamage;
        }
    }

    private void OnDealtDamage(Vector2 damage, bool selfDamage)
    {
        if (selfDamage)
        {
            return;
        }
        timeLeft = duration;
        if (!isOn)
        {
            isOn = true;
            Scale(hpMultiplier, true);
        }
    }

    private void Update()
    {
        if (!isOn)
        {
            return;
        }
        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f)
        {
            isOn = false;
            Scale(hpMultiplier, false);
        }
    }
}

// While at full health the player has more health.
public class StatsWhenFullHP : HealthMultiplierEffect
{
    public float healthMultiplier = 1.5f;

    private bool isOn;

    private void Update()
    {
        if (data == null || data.dead)
        {
            return;
        }
        bool full = data.health >= data.maxHealth * 0.99f;
        if (full != isOn)
        {
            isOn = full;
            Scale(healthMultiplier, full);
        }
    }
}
