/*
 * Checks the player's respawn counters every 0.2 seconds. When the last remaining respawn has been
 * spent, it powers up the player for 3 seconds: it adds a NecronomiconBuffMono with gun modifiers,
 * plays a randomly chosen rise sound and forces a block on every check while the buff lasts.
 * canTrigger arms the effect whenever a respawn is left and disarms it once it fires, so the
 * effect fires once each time the respawns run out. applyStats and effectStartTime then time the
 * buff's removal.
 */
using ModdingUtils.MonoBehaviours;
using Sonigon;
using UnboundLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DalbeVel.Cards
{
    public class NecronomiconMono : MonoBehaviour
    {

        public static SoundEvent demonRiseSound;

        public CharacterStatModifiers stats;
        /// <summary>
        /// canTrigger starts true and is set true again whenever remainingRespawns is above zero.
        /// </summary>
        private bool canTrigger;


        private bool applyStats;

        
        private bool infBlockCD = false;

        public Player player;

        private Gun gun;

        private float startTime;
        private float effectStartTime;
        /// <summary>
        /// The seconds between checks of the respawn counters and the forced block.
        /// </summary>
        private readonly float updateDelay = 0.2f;

        private SoundParameterIntensity soundParameterIntensity =
            new(1f / 2f, UpdateMode.Once);

        private void Start()
        {

            player = GetComponent<Player>();
            stats = GetComponent<CharacterStatModifiers>();
            var data = GetComponentInParent<CharacterData>();

            ResetTimer();
            canTrigger = true;
            applyStats = false;
            infBlockCD = false;

        }

        private void Update()
        {
            if (Time.time >= startTime + updateDelay)
            {
                // Only players with at least one respawn are watched.
                if (stats.respawns > 0)
                {
                    if (!canTrigger)
                        if (stats.remainingRespawns > 0)
                        {
                            canTrigger = true;
                        }
                    if (stats.remainingRespawns == 0)
                        if (canTrigger)
                        {

                            NecronomiconBuffMono necrobonus = player.gameObject.AddComponent<NecronomiconBuffMono>();

                            // The buff doubles projectile speed and damage and sets
                            // attackSpeed_mult to 0.7.
                            necrobonus.gunStatModifier.projectileSpeed_mult = 2;
                            necrobonus.gunStatModifier.damage_mult = 2f;
                            necrobonus.gunStatModifier.attackSpeed_mult = 0.7f;

                            infBlockCD = true;

                            SoundContainer newSounds = ScriptableObject.CreateInstance<SoundContainer>();

                            System.Random rnd = new System.Random();
                            // Next(1, 6) returns 1 to 5, so each value picks one of the five
                            // clips.
                            var random = rnd.Next(1, 6);
                            if (random == 1) newSounds.audioClip[0] = Assets.DemRes1;
                            if (random == 2) newSounds.audioClip[0] = Assets.DemRes2;
                            if (random == 3) newSounds.audioClip[0] = Assets.DemRes3;
                            if (random == 4) newSounds.audioClip[0] = Assets.DemRes4;
                            if (random == 5) newSounds.audioClip[0] = Assets.DemRes5;
                            

                            newSounds.setting.volumeIntensityEnable = true; 
                            demonRiseSound = ScriptableObject.CreateInstance<SoundEvent>();
                            demonRiseSound.soundContainerArray[0] = newSounds;

                            
                            // For example, a local scale of 1 with master and effects volume at 1
                            // gives 1 / 1.2 × 1.15 ≈ 0.96.
                            soundParameterIntensity.intensity = (this.transform.localScale.x * Optionshandler.vol_Master *
                                                                 Optionshandler.vol_Sfx / 1.2f) *
                                           1.15f;

                            SoundManager.Instance.Play(demonRiseSound, this.transform, soundParameterIntensity);


                            canTrigger = false;
                            applyStats = true;
                            ResetEffectTimer();

                        }
                }

                ResetTimer();

                // While the buff lasts, a block is forced each 0.2-second check, starting in the
                // same check that fired the effect.
                if (infBlockCD)
                {
                    player.data.block.RPCA_DoBlock(false, true);
                }
            }
            
            
            if (applyStats)
            {
                // After 3 seconds the buff component is removed and the forced blocking stops.
                if (Time.time >= effectStartTime + 3f)
                {

                    Object.Destroy(base.GetComponent<Player>().GetComponent<NecronomiconBuffMono>());
                    
                    Debug.Log("buff mono destroyed");
                    applyStats = false;
                    ResetEffectTimer();
                    infBlockCD = false;
                }
            }
        }


    private void ResetTimer()
        {
            startTime = Time.time;
        }

        private void ResetEffectTimer()
        {
            effectStartTime = Time.time;

        }

        /// <summary>
        /// Removes only this component. The private timers and flags go with it.
        /// </summary>
        public void Destroy()
        {
            Destroy(this);
        }
    }

}
