/*
 * Stores damage taken as charge for a kinetic shot and shows it as a percentage badge. AddCharge
 * adds damage scaled by the stack-based rate, capped at a maximum tied to gun damage.
 * ConsumeCharge returns the whole store and zeroes it. The owner computes its displayed fraction
 * from the stored charge each frame, while other clients display only the fraction received
 * through RPC_SyncCharge, which AddCharge sends at most every 0.2 s. Charge is cleared at point
 * end and on revive.
 */
using System.Collections;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using Photon.Pun;
using UnboundLib.Networking;
using CooldownUILib;
using HarmonyLib;

namespace DalbeVel.Effects
{
    public class KineticArmorMono : MonoBehaviour
    {
        public int stackCount = 1;
        private float storedCharge = 0f;
        /// <summary>
        /// Fraction from 0 to 1 shown on the badge; on the owner it is recomputed from storedCharge
        /// each frame, and elsewhere it is whatever the last sync sent.
        /// </summary>
        private float displayCharge = 0f;
        private const float BASE_CHARGE_RATE = 0.25f;
        private const float CHARGE_RATE_PER_STACK = 0.15f;
        private const float BASE_BULLET_DAMAGE = 55f;
        private const float SYNC_INTERVAL = 0.2f;
        private float lastSyncTime = -999f;

        private static readonly Color chargeColorLow = new Color(1f, 0.5f, 0.1f);
        private static readonly Color chargeColorFull = new Color(1f, 0.95f, 0.6f);

        private Player player;
        private CharacterData data;
        private CooldownUI cooldownUI;

        private void Start()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, OnPointEnd);

            if (data?.healthHandler != null) data.healthHandler.reviveAction += OnRevive;

            // Unlike GravitySurgeMono, the badge is created on every client, so remote players
            // also see the synced percentage.
            cooldownUI = CooldownUI.Create(transform, 1f);
            cooldownUI.SetIcon("!", new Color(1f, 0.65f, 0.05f));
        }

        private void Update()
        {
            if (data != null && data.view.IsMine)
            {
                float maxCharge = GetMaxCharge();
                // Example: 20 stored against a 55 maximum gives 0.36, drawn as 36%.
                displayCharge = maxCharge > 0f ? Mathf.Clamp01(storedCharge / maxCharge) : 0f;
            }

            UpdateUI();
        }


        private void UpdateUI()
        {
            if (cooldownUI == null) return;
            if (data != null && data.dead)
            {
                cooldownUI.Hide();
                return;
            }
            if (displayCharge <= 0f)
            {
                cooldownUI.Hide();
                return;
            }

            int percent = Mathf.RoundToInt(displayCharge * 100f);
            Color chargeColor = Color.Lerp(chargeColorLow, chargeColorFull, displayCharge);
            cooldownUI.ShowText($"{percent}%", chargeColor);
        }

        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            storedCharge = 0f;
            // Every client's copy registers this hook, so each clears its own stored and displayed
            // charge without a sync.
            displayCharge = 0f;
            yield break;
        }

        private void OnRevive()
        {
            storedCharge = 0f;
            displayCharge = 0f;
            if (data != null && data.view.IsMine)
                NetworkingManager.RPC(typeof(KineticArmorMono), nameof(RPC_SyncCharge), data.view.ViewID, 0f);
        }

        private float GetMaxCharge()
        {
            if (player?.data?.weaponHandler?.gun == null) return BASE_BULLET_DAMAGE;
            // Maximum charge is 55 times the gun's damage value, or a flat 55 without a gun; for
            // example, damage 1.5 caps the store at 82.5.
            return player.data.weaponHandler.gun.damage * BASE_BULLET_DAMAGE;
        }

        /// <summary>
        /// Example: 1 stack gives 0.25 and 3 stacks give 0.55; with 0 stacks, reachable through
        /// RemoveStack, the rate is 0.10.
        /// </summary>
        public float GetChargeRate() => BASE_CHARGE_RATE + ((stackCount - 1) * CHARGE_RATE_PER_STACK);

        // Called from ModImpl when a non-Kinetic projectile hits
        public void AddCharge(float damage)
        {
            if (damage <= 0f) return;
            // Example at 1 stack with a 55 maximum: a 40-damage hit adds 10, and repeated hits
            // stop at 55.
            storedCharge = Mathf.Min(storedCharge + damage * GetChargeRate(), GetMaxCharge());

            // Sync to all clients
            if (Time.time - lastSyncTime >= SYNC_INTERVAL)
            {
                // Hits inside the 0.2 s interval update storedCharge but send nothing, so remote
                // badges can lag until a later hit or a consume.
                lastSyncTime = Time.time;
                float maxCharge = GetMaxCharge();
                float sendPct = maxCharge > 0f ? storedCharge / maxCharge : 0f;
                NetworkingManager.RPC(typeof(KineticArmorMono), nameof(RPC_SyncCharge), data.view.ViewID, sendPct);
            }
        }

        public float GetStoredCharge() => storedCharge;

        // Called from ModImpl when Kinetic projectile hits
        public float ConsumeCharge()
        {
            float consumed = storedCharge;
            if (storedCharge > 0f)
            {
                storedCharge = 0f;
                NetworkingManager.RPC(typeof(KineticArmorMono), nameof(RPC_SyncCharge), data.view.ViewID, 0f);
            }
            return consumed;
        }

        public void AddStack() => stackCount++;
        public void RemoveStack() => stackCount = Mathf.Max(0, stackCount - 1);

        // --- Network Sync ---

        [UnboundRPC]
        public static void RPC_SyncCharge(int playerViewID, float chargePct)
        {
            PhotonView pv = PhotonNetwork.GetPhotonView(playerViewID);
            if (pv == null) return;
            KineticArmorMono mono = pv.GetComponent<KineticArmorMono>() ?? pv.GetComponentInParent<KineticArmorMono>();
            // The owner ignores incoming values because it computes displayCharge itself; the
            // component is searched for on the view's object and then on its parents.
            if (mono != null && !mono.data.view.IsMine) mono.displayCharge = chargePct;
        }

        private void OnDestroy()
        {
            GameModeManager.RemoveHook(GameModeHooks.HookPointEnd, OnPointEnd);
            if (data?.healthHandler != null) data.healthHandler.reviveAction -= OnRevive;
            if (cooldownUI != null) Destroy(cooldownUI.gameObject);
        }
    }
}
