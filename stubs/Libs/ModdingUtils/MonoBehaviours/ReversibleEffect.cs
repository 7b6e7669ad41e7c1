// Replacement for ModdingUtils: ReversibleEffect, a component on a player that changes its stats and gives them back.
using System.Runtime.CompilerServices;
using ModdingUtils.Extensions;
using UnboundLib.Extensions;
using UnityEngine;

namespace ModdingUtils.MonoBehaviours
{
    // Set the modifiers, then ApplyModifiers (Start does it when applyImmediately stays true);
    // ClearModifiers gives the changes back, and so does destroying the component.
    // The effect lasts for livesToEffect lives of the player (1 unless SetLivesToEffect says otherwise):
    // it removes itself when the player has died that many times.
    public abstract class ReversibleEffect : MonoBehaviour
    {
        public Player player;
        public CharacterData data;
        public GunAmmo gunAmmo;
        private Gun gun;
        private Block block;
        private CharacterStatModifiers characterStatModifiers;

        public GunStatModifier gunStatModifier = new GunStatModifier();
        public GunAmmoStatModifier gunAmmoStatModifier = new GunAmmoStatModifier();
        public CharacterStatModifiersModifier characterStatModifiersModifier = new CharacterStatModifiersModifier();
        public BlockModifier blockModifier = new BlockModifier();
        public CharacterDataModifier characterDataModifier = new CharacterDataModifier();

        public bool applyImmediately = true;
        public bool modifiersActive;

        private int livesToEffect = 1;
        private int livesEffected;
        private bool deathCounted;

        protected void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            if (data == null && player != null)
            {
                data = player.data;
            }
            block = GetComponent<Block>();
            characterStatModifiers = GetComponent<CharacterStatModifiers>();
            gun = data.GetGun();
            gunAmmo = gun.GetGunAmmo();
            OnAwake();
        }

        protected void Start()
        {
            OnStart();
            if (applyImmediately)
            {
                ApplyModifiers();
            }
        }

        protected void Update()
        {
            if (CountDeath())
            {
                return;
            }
            OnUpdate();
        }

        protected void OnEnable()
        {
            OnOnEnable();
        }

        protected void OnDisable()
        {
            OnOnDisable();
            CountDeath();
        }

        protected void OnDestroy()
        {
            OnOnDestroy();
            if (modifiersActive)
            {
                ClearModifiers(false);
            }
        }

        public virtual void OnAwake()
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnOnEnable()
        {
        }

        public virtual void OnOnDisable()
        {
        }

        public virtual void OnOnDestroy()
        {
        }

        // Puts the modifiers on the player (taking off the ones this effect already put on first).
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyModifiers()
        {
            if (modifiersActive)
            {
                ClearModifiers(false);
            }
            if (gun != null)
            {
                gunStatModifier.ApplyGunStatModifier(gun);
            }
            if (gunAmmo != null)
            {
                gunAmmoStatModifier.ApplyGunAmmoStatModifier(gunAmmo);
            }
            if (characterStatModifiers != null)
            {
                characterStatModifiersModifier.ApplyCharacterStatModifiersModifier(characterStatModifiers);
            }
            if (block != null)
            {
                blockModifier.ApplyBlockModifier(block);
            }
            if (data != null)
            {
                characterDataModifier.ApplyCharacterDataModifier(data);
            }
            modifiersActive = true;
        }

        // Gives back what ApplyModifiers changed; clear: also sets the modifiers back to no change.
        public void ClearModifiers(bool clear = true)
        {
            gunStatModifier.RemoveGunStatModifier(gun, clear);
            gunAmmoStatModifier.RemoveGunAmmoStatModifier(gunAmmo, clear);
            characterStatModifiersModifier.RemoveCharacterStatModifiersModifier(characterStatModifiers, clear);
            blockModifier.RemoveBlockModifier(block, clear);
            characterDataModifier.RemoveCharacterDataModifier(data, clear);
            modifiersActive = false;
        }

        public void SetLivesToEffect(int lives)
        {
            livesToEffect = lives;
        }

        public void Destroy()
        {
            Object.Destroy(this);
        }

        // One life used each time the player dies; none left: the effect ends. True when it ends now.
        private bool CountDeath()
        {
            if (data == null)
            {
                return false;
            }
            if (!data.dead)
            {
                deathCounted = false;
                return false;
            }
            if (deathCounted)
            {
                return false;
            }
            deathCounted = true;
            livesEffected++;
            if (livesEffected >= livesToEffect)
            {
                Destroy();
                return true;
            }
            return false;
        }
    }
}
