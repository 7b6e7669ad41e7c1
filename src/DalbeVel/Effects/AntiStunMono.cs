/*
 * Cancels stuns on the frame they appear. While the player is not stunned, it snapshots the body's
 * velocity field through reflection. As soon as isStunned is set, it tears down the stun
 * animation, ends the stun and writes the last snapshot back, so movement continues as before. A
 * throttled shield flash marks each resisted stun.
 */
using Sonigon;
using UnityEngine;
using UnboundLib;
namespace DalbeVel.Effects
{
    public class AntiStunMono : MonoBehaviour
    {
        private CharacterData data = null;
        public Player player = null;

        /// <summary>
        /// Minimum seconds between resist flashes; a stun detected on consecutive frames flashes at
        /// most once per 0.15 s.
        /// </summary>
        private readonly float effectCooldown = 0.15f;

        private Vector2 lastMoveSpeed;
        private float lastEffectTime = 0f;

        public void Start()
        {
            data = GetComponentInParent<CharacterData>();
            player = GetComponent<Player>();
        }

        public void Update()
        {
            if (player == null || player.data == null) return;

            if (player.data.isStunned)
            {
                CancelStun();
                PlayResistEffect();
            }
            else
            {
                // The snapshot is taken only on non-stunned frames, so it holds the velocity from
                // just before the stun began.
                TrySaveVelocity();
            }
        }

        private void CancelStun()
        {
            StunHandler stunHandler = player.data.stunHandler;
            stunHandler.codeAnim.StopAllCoroutines();
            stunHandler.codeAnim.currentState = CodeAnimationInstance.AnimationUse.None;
            stunHandler.codeAnim.animations = new CodeAnimationInstance[0];
            stunHandler.codeAnim.isPlaying = false;
            stunHandler.StopStun();

            // Restore velocity from the saved snapshot.
            player.data.playerVel.SetFieldValue("velocity", this.lastMoveSpeed);
        }

        private void PlayResistEffect()
        {
            if (Time.time - lastEffectTime < effectCooldown) return;
            lastEffectTime = Time.time;

            Color resistColor = new Color(0.3f, 0.8f, 1f, 1f);
            ShieldEffect.PlayShieldEffect(player, resistColor, 1f, 0.8f);
        }

        private void TrySaveVelocity()
        {
            // Any reflection failure is swallowed, leaving the previous snapshot in place.
            try
            {
                this.lastMoveSpeed = (Vector2)player.data.playerVel.GetFieldValue("velocity");
            }
            catch
            {
            }
        }

        private void OnDestroy() { }
    }
}
