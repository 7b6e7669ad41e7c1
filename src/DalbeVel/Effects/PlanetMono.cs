/*
 * Holds two player effects. GravityFieldMono pulls other players toward its owner, and
 * PlanetRegenMono heals its player by a share of max health. Each physics step, the field visits
 * every other player that is playing, alive, has positive health and is simulated, and skips any
 * that carry AntiKnockbackMono. For the rest it adds a distance-based change to PlayerVelocity's
 * velocity field through reflection. Stacks multiply the pull. Reflection lookups are cached in
 * static fields on the first Start.
 */
using System.Reflection;
using UnityEngine;
using DalbeVel.MonoBehaviors;
using DalbeVel.Cards;

namespace DalbeVel.Effects
{
    public class GravityFieldMono : MonoBehaviour
    {
        private Player player = null;
        private float pullForce = 100f;
        private float maxDistance = 30f;
        private float minDistance = 2f;
        private float deadZone = 5f;
        private float weakZoneEnd = 10f;
        private int stacks = 1;
        private static FieldInfo simulatedField;
        private static FieldInfo velocityField;
        private static bool reflectionInitialized = false;

        public void Start()
        {
            player = GetComponent<Player>();
            if (!reflectionInitialized)
            {
                simulatedField = typeof(PlayerVelocity).GetField("simulated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                velocityField = typeof(PlayerVelocity).GetField("velocity", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                reflectionInitialized = true;
            }
        }

        public void FixedUpdate()
        {
            if (player == null || !player.data.isPlaying || player.data.dead)
                return;

            Vector3 myPosition = transform.position;

            foreach (var target in PlayerManager.instance.players)
            {
                if (target.playerID == player.playerID)
                    continue;

                if (!IsValidTarget(target))
                    continue;

                PullPlayer(target, myPosition);
            }
        }

        private bool IsValidTarget(Player target)
        {
            if (target == null) return false;
            if (target.data == null) return false;
            if (!target.data.isPlaying) return false;
            if (target.data.dead) return false;
            if (target.data.health <= 0f) return false;

            // If playerVel or the reflected field is missing, the simulated check is skipped and
            // the target still counts as valid.
            if (target.data.playerVel != null && simulatedField != null)
            {
                bool simulated = (bool)simulatedField.GetValue(target.data.playerVel);
                if (!simulated) return false;
            }

            return true;
        }

        private void PullPlayer(Player target, Vector3 myPosition)
        {
            var antiKnockback = target.gameObject.GetComponent<AntiKnockbackMono>();
            if (antiKnockback != null)
                return;

            Vector3 direction = myPosition - target.transform.position;
            float distance = direction.magnitude;

            // Only players between 2 and 30 units away are pulled.
            if (distance > maxDistance || distance < minDistance) return;

            float actualForce;
            
            // From 2 to 5 units the pull rises linearly from 0 to 10% of pullForce. From 5 to 10
            // units it rises from 10% to 30%, and beyond that it stays at 30%. For example, a
            // distance of 7.5 gives t = 0.5, so the force is 100 * 0.2 = 20.
            if (distance < deadZone)
            {
                float t = (distance - minDistance) / (deadZone - minDistance);
                actualForce = pullForce * t * 0.1f;
            }
            else if (distance < weakZoneEnd)
            {
                float t = (distance - deadZone) / (weakZoneEnd - deadZone);
                actualForce = pullForce * (0.1f + t * 0.2f);
            }
            else
            {
                actualForce = pullForce * 0.3f;
            }
            
            // The force is scaled by the physics step and by stacks. With a 0.02 s step and 2
            // stacks, the 20 above becomes 0.8 of added velocity per step.
            actualForce *= Time.fixedDeltaTime * stacks;
            
            Vector2 forceVector = (Vector2)(direction.normalized * actualForce);
            var playerVelocity = target.data.playerVel;
            
            if (playerVelocity != null && velocityField != null)
            {
                Vector2 currentVel = (Vector2)velocityField.GetValue(playerVelocity);
                currentVel += forceVector;
                
                velocityField.SetValue(playerVelocity, currentVel);
            }
        }

        public void AddStack() => stacks++;

        public bool RemoveStack()
        {
            // Returns true once the count reaches zero or below; removing the component is left to
            // the caller.
            stacks--;
            return stacks <= 0;
        }

        private void OnDestroy()
        {
        }
    }
}

namespace DalbeVel.Effects
{
    /// <summary>
    /// player and stackCount are set from outside. Until player is set, Update does nothing.
    /// </summary>
    public class PlanetRegenMono : MonoBehaviour
    {
        public Player player;
        public int stackCount = 0;

        private void Update()
        {
            if (player == null || player.data == null || player.data.dead || !player.data.isPlaying)
                return;

            if (player.data.health >= player.data.maxHealth)
                return;

            // Heals 1% of max health per stack, scaled by TimeHandler.deltaTime. With 100 max
            // health and 3 stacks that is 3 times deltaTime per frame, and healing stops once
            // health reaches max.
            float healAmount = player.data.maxHealth * 0.01f * stackCount * TimeHandler.deltaTime;
            player.data.healthHandler.Heal(healAmount);
        }
    }
}
