/*
 * Gives a player who holds a card named "Heal me" extra regeneration while below full health.
 * Every 0.1 s, HealMeMono counts those cards and adds a HealMeRegenMono if any are held and none
 * is active. That effect adds 20 regeneration on start and removes itself once health is full or
 * the player is dead, at zero health or inactive. On destroy it takes the 20 back and clears the
 * active flag, so HealMeMono can add it again. The bonus is 20 however many such cards are held.
 */
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using ModdingUtils.MonoBehaviours;


namespace DalbeVel.MonoBehaviors
{
    public class HealMeMono : MonoBehaviour
    {
        internal Player player;
        internal Gun gun;
        internal GunAmmo gunAmmo;
        internal Gravity gravity;
        internal HealthHandler healthHandler;
        internal CharacterData data;
        internal Block block;
        private float startTime;
        private readonly float updateDelay = 0.1f;
        public int healMeCardCount;
        /// <summary>
        /// Set when a regen component is added and cleared by its OnOnDestroy, so at most one is
        /// added at a time.
        /// </summary>
        public bool active;

        void Start()
        {
            data = GetComponentInParent<CharacterData>();
            // On revive, the timer and the card count restart.
            data.healthHandler.reviveAction += new System.Action(this.ResetTimer);
        }
        void OnDestroy()
        {
            data.healthHandler.reviveAction -= new System.Action(this.ResetTimer);
        }

        public void Destroy()
        {
            Object.Destroy(this);
        }
        /// <summary>
        /// Assumes the GameObject has a Player whose Holding holds a Gun.
        /// </summary>
        public void Awake()
        {
            player = gameObject.GetComponent<Player>();
            gun = player.GetComponent<Holding>().holdable.GetComponent<Gun>();
            data = player.GetComponent<CharacterData>();
            healthHandler = player.GetComponent<HealthHandler>();
            gravity = player.GetComponent<Gravity>();
            block = player.GetComponent<Block>();
            gunAmmo = gun.GetComponentInChildren<GunAmmo>();
            healMeCardCount = 0;
        }

        void Update()
        {
            if (Time.time >= startTime + updateDelay)
            {
                // ResetTimer also zeroes the count, so each pass counts afresh; two matching cards
                // give 2.
                ResetTimer();
                for (var i = 0; i <= player.data.currentCards.Count - 1; i++)
                {
                    // Only an exact, case-sensitive name match counts.
                    if (player.data.currentCards[i].cardName == "Heal me")
                    {
                        healMeCardCount += 1;
                    }
                }
                if (healMeCardCount > 0)
                { ResetTimer(); if (player.data.health < player.data.maxHealth && !active) { active = true; player.transform.gameObject.AddComponent<HealMeRegenMono>(); } }
            }
        }

        private void ResetTimer()
        {
            startTime = Time.time;
            healMeCardCount = 0;
        }
    }
    public class HealMeRegenMono : ReversibleEffect
    {
        private ReversibleColorEffect colorEffect;
        private readonly Color color = (Color.blue);
        private readonly float updateDelay = 0.1f;
        HealMeMono effect;
        float startTime;

        public override void OnOnEnable()
        {
        }

        public override void OnStart()
        {
            // Added once per effect instance and subtracted again in OnOnDestroy.
            player.data.healthHandler.regeneration += 20;
            effect = player.GetComponent<HealMeMono>();
            ResetTimer();
        }

        public override void OnUpdate()
        {
            if (Time.time >= startTime + updateDelay)
            {
                ResetTimer();
                if (player.data.health >= player.data.maxHealth)
                {
                    Destroy();
                }
                // The effect keeps running only while the player is alive, has positive health and
                // is active.
                if (!base.GetComponent<Player>().data.dead && !(base.GetComponent<Player>().data.health <= 0f) && base.GetComponent<Player>().gameObject.activeInHierarchy)
                {
                    return;
                }
                ResetTimer();
                Destroy();
            }
        }

        public override void OnOnDisable()
        {
        }

        /// <summary>
        /// Subtracts only when at least 20 is present, so this step never pushes regeneration below
        /// zero.
        /// </summary>
        public override void OnOnDestroy()
        {
            effect.active = false;
            if (player.data.healthHandler.regeneration >= 20)
            { player.data.healthHandler.regeneration -= 20; }
        }
        private void ResetTimer()
        {
            startTime = Time.time;
        }
    }
}
