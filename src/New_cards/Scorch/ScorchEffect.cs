/*
 * Holds the Scorch fire and burn values for one player and clears both pools between points. Start
 * makes sure the TrailFire and scatter pools exist and registers a PointEnd hook that calls
 * ReturnAllActive on both pools. OnDestroy removes that hook again. ScorchHitEffect reads the
 * getters when a bullet lands.
 */
using Sonigon;
using UnityEngine;
using UnboundLib.GameModes;
using DalbeVel.Effects;
using System.Collections.Generic;

namespace DalbeVel.Cards
{
public class ScorchEffect : MonoBehaviour
{
    public Player owner;
    
    private const float BASE_FIRE_DURATION = 5f;    
    public const float FIRE_DURATION_BONUS = 2f; 
    
    private const float BURN_DURATION_BASE = 2f;
    private const float BURN_DAMAGE_PER_TICK = 0.075f;
    
    void Start()
    {
        TrailFirePool.EnsureInitialized();
        ScorchScatterPool.EnsureInitialized();
        
        GameModeManager.AddHook("PointEnd", OnPointEnd);
    }
    
    private void OnDestroy()
    {
        GameModeManager.RemoveHook("PointEnd", OnPointEnd);
    }
    
    private System.Collections.IEnumerator OnPointEnd(IGameModeHandler gm)
    {
        TrailFirePool.ReturnAllActive();
        ScorchScatterPool.ReturnAllActive();
        yield break;
    }
    
    /// <summary>
    /// A fire lasts 5 + 2 = 7 s.
    /// </summary>
    public float GetFireDuration() => BASE_FIRE_DURATION + FIRE_DURATION_BONUS;
    
    public float GetBurnDuration()
    {
        BlazingTrailEffect blazingTrail = owner?.GetComponent<BlazingTrailEffect>();
        if (blazingTrail != null)
        {
            // Each BlazingTrailEffect stack beyond the first adds 2 s, so 3 stacks give 2 + 2 * 2
            // = 6 s. With no owner or no BlazingTrailEffect, the base 2 s applies.
            return BURN_DURATION_BASE + 2f * (blazingTrail.stackCount - 1);
        }
        return BURN_DURATION_BASE;
    }
    
    public float GetBurnDamagePerTick() => BURN_DAMAGE_PER_TICK;
}
}
