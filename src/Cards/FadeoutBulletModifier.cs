/*
 * Gives a bullet a 50% chance to blind the player it hits. When the bullet starts, only the client
 * that owns its PhotonView rolls the chance. A winning roll tints the bullet and its trail purple
 * on that client, and an RPC tints them on the other clients. On a player hit, the owner sends a
 * second RPC carrying the target's player ID and a 3-second duration. Each receiving client then
 * attaches or reuses a FadeoutVisionEffect on that player and applies it.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using Photon.Pun;

namespace DalbeVel.Cards
{
    public class FadeoutBulletModifier : RayHitEffect
    {
        // ===== КАСТОМИЗАЦИЯ ЭФФЕКТА =====
        private const float TRIGGER_CHANCE = 0.50f;     // 50% шанс
        private const float EFFECT_DURATION = 3f;       // секунды эффекта

        // Цвет обводки и картинки (фиолетовый)
        private static readonly Color FADEOUT_COLOR = new Color(0.6f, 0.2f, 0.8f, 1f);
        // =================================

        private ProjectileHit projectileHit = null;
        /// <summary>
        /// chanceRolled makes the roll happen once per bullet even if RollChance is called again.
        /// willTrigger holds the result, and DoHitEffect checks it.
        /// </summary>
        private bool chanceRolled = false;
        private bool willTrigger = false;
        private SpriteRenderer bulletSprite = null;
        private TrailRenderer bulletTrail = null;
        
        private void Awake()
        {
            // Базовый метод, просто пустышка
        }
        
        private void Start()
        {
            this.projectileHit = this.GetComponentInParent<ProjectileHit>();
            RollChance();
        }
        
        // Roll chance ТОЛЬКО для владельца пули
        private void RollChance()
        {
            if (chanceRolled) return;
            chanceRolled = true;
            
            PhotonView pv = this.GetComponentInParent<PhotonView>();
            // With no PhotonView the bullet counts as local, so offline play still rolls and
            // triggers.
            bool isMine = pv != null ? pv.IsMine : true;
            
            if (isMine)
            {
                float roll = UnityEngine.Random.value;
                // Random.value lies in [0, 1], so a roll of 0.37 triggers and 0.62 does not. About
                // half of owned bullets qualify.
                willTrigger = roll <= TRIGGER_CHANCE;
                
                if (willTrigger)
                {
                    ApplyBulletColor();
                    
                    // Синхронизируем цвет с другими игроками
                    if (pv != null)
                    {
                        // Other clients never roll. They learn of a winning roll only through this
                        // call, which is keyed by the bullet's view ID.
                        NetworkingManager.RPC(typeof(FadeoutBulletModifier), nameof(RPC_ColorBullet), pv.ViewID);
                    }
                }
            }
        }
        
        [UnboundRPC]
        public static void RPC_ColorBullet(int viewId)
        {
            // Negative IDs are ignored before the lookup. A view that can't be found on this
            // client also ends the call quietly.
            if (viewId < 0) return;
            
            var photonView = PhotonView.Find(viewId);
            if (photonView == null) return;
            
            var modifier = photonView.GetComponentInChildren<FadeoutBulletModifier>();
            if (modifier != null)
            {
                // Setting willTrigger here only marks the remote copy. The hit effect itself is
                // still sent only from the owner in DoHitEffect.
                modifier.willTrigger = true;
                modifier.ApplyBulletColor();
            }
        }
        
        private void ApplyBulletColor()
        {
            // Самый простой способ - напрямую перекрасить SpriteRenderer пули
            bulletSprite = this.GetComponentInParent<SpriteRenderer>();
            // The sprite is looked for first on this object and its ancestors, then among the
            // parent's children. If neither has one, only the trail is tinted.
            if (bulletSprite == null)
            {
                bulletSprite = this.transform.parent?.GetComponentInChildren<SpriteRenderer>();
            }
            
            if (bulletSprite != null)
            {
                bulletSprite.color = FADEOUT_COLOR;
            }
            
            bulletTrail = this.GetComponentInParent<TrailRenderer>();
            if (bulletTrail == null)
            {
                bulletTrail = this.transform.parent?.GetComponentInChildren<TrailRenderer>();
            }
            
            if (bulletTrail != null)
            {
                bulletTrail.startColor = FADEOUT_COLOR;
                // The trail keeps the purple hue but ends fully transparent, so its tail fades
                // out.
                bulletTrail.endColor = new Color(FADEOUT_COLOR.r, FADEOUT_COLOR.g, FADEOUT_COLOR.b, 0f);
            }
        }
        
        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            if (hit.transform == null) return HasToReturn.canContinue;
            
            // Hits on other bullets are passed over. The tag only has to contain "Bullet".
            if (hit.transform.gameObject.tag.Contains("Bullet")) 
                return HasToReturn.canContinue;
            
            // The player is looked up on the hit object, then on its parents. Hits on anything
            // else end here with no effect.
            Player hitPlayer = hit.transform.GetComponent<Player>();
            if (hitPlayer == null) hitPlayer = hit.transform.GetComponentInParent<Player>();
            if (hitPlayer == null) return HasToReturn.canContinue;
            
            // ProjectileHit is fetched again in case Start has not cached it yet.
            if (this.projectileHit == null) this.projectileHit = this.GetComponentInParent<ProjectileHit>();
            if (this.projectileHit == null || this.projectileHit.ownPlayer == null) 
                return HasToReturn.canContinue;
            
            // Синхронизируем эффект со всеми клиентами
            PhotonView pv = this.GetComponentInParent<PhotonView>();
            // Only the owning client, or offline play, sends the effect, so one hit produces one
            // RPC rather than one per client.
            if (pv != null ? pv.IsMine : true)
            {
                if (willTrigger)
                {
                    // RPC для применения эффекта у всех клиентов
                    this.ApplyFadeoutEffectSynced(hitPlayer.playerID, EFFECT_DURATION);
                }
            }
            
            // Every path returns canContinue, so the bullet's other hit handling still runs after
            // this effect.
            return HasToReturn.canContinue;
        }
        
        private void ApplyFadeoutEffectSynced(int targetPlayerId, float duration)
        {
            NetworkingManager.RPC(typeof(FadeoutBulletModifier), nameof(RPCA_ApplyFadeoutEffect), targetPlayerId, duration);
        }
        
        private static Player GetPlayerByID(int playerID)
        {
            // Linear scan of the player list. It returns null when no player matches, and the RPC
            // then does nothing.
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p != null && p.playerID == playerID)
                {
                    return p;
                }
            }
            return null;
        }
        
        [UnboundRPC]
        public static void RPCA_ApplyFadeoutEffect(int targetPlayerId, float duration)
        {
            Player targetPlayer = GetPlayerByID(targetPlayerId);
            if (targetPlayer == null) return;
            
            // GetOrAddComponent reuses an effect already on the player, so repeated hits extend it
            // instead of stacking components.
            var fadeoutEffect = targetPlayer.gameObject.GetOrAddComponent<FadeoutVisionEffect>();
            if (fadeoutEffect == null)
            {
                return;
            }
            
            fadeoutEffect.ApplyEffect(duration);
        }
        
        public void Destroy()
        {
            // Removes only this component and leaves the bullet in place.
            UnityEngine.Object.Destroy(this);
        }
    }
}
