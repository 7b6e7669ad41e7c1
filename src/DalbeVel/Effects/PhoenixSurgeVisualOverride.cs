/*
 * Rescales a spawned kamikaze explosion visual to match the Phoenix Surge radius. The ratio 10/15,
 * about 0.667, is applied to line radius and width and to particle size and speed. Line radius 9
 * becomes 6, width 7.6 becomes about 5.07, particle size 0.5 becomes about 0.33, and speed 15
 * becomes 10. Scaling runs right away in ApplyTo, again in Start, and once more a frame later, so
 * values changed in between are set again.
 */
using System.Reflection;
using UnityEngine;

namespace DalbeVel.Effects
{
    public class PhoenixSurgeVisualOverride : MonoBehaviour
    {
        private const float SourceExplosionRadius = 15f;
        private const float SourceLineRadius = 9f;
        private const float SourceLineStartWidth = 7.6f;
        private const float SourceParticleStartSize = 0.5f;
        private const float SourceParticleStartSpeed = 15f;

        /// <summary>
        /// Both fields are private on LineEffect and are reached through reflection. If a lookup
        /// fails, the null-conditional SetValue calls below quietly skip that step.
        /// </summary>
        private static readonly FieldInfo LineEffectInitedField = typeof(LineEffect).GetField("inited", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo LineEffectStartWidthField = typeof(LineEffect).GetField("startWidth", BindingFlags.Instance | BindingFlags.NonPublic);

        public static void ApplyTo(GameObject visual)
        {
            if (visual == null) return;
            var marker = visual.AddComponent<PhoenixSurgeVisualOverride>();
            marker.ApplyVisualScale();
        }

        private void Start()
        {
            ApplyVisualScale();
            StartCoroutine(ApplyAfterKamikazeSpawner());
        }

        private System.Collections.IEnumerator ApplyAfterKamikazeSpawner()
        {
            yield return null;
            ApplyVisualScale();
        }

        private void ApplyVisualScale()
        {
            float scale = PhoenixSurgeMono.ExplosionRadius / SourceExplosionRadius;
            float lineRadius = SourceLineRadius * scale;
            float lineStartWidth = SourceLineStartWidth * scale;

            var lineEffects = GetComponentsInChildren<LineEffect>(true);
            foreach (var lineEffect in lineEffects)
            {
                if (lineEffect == null) continue;

                // Clearing inited and calling the private Init rebuilds each line effect before
                // the new radius and width are set. Play then restarts it with those values.
                LineEffectInitedField?.SetValue(lineEffect, false);
                typeof(LineEffect).InvokeMember("Init", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, lineEffect, new object[0]);

                lineEffect.radius = lineRadius;
                LineEffectStartWidthField?.SetValue(lineEffect, lineStartWidth);
                lineEffect.Play();
            }

            var particles = GetComponentsInChildren<ParticleSystem>(true);
            foreach (var particle in particles)
            {
                if (particle == null) continue;

                var main = particle.main;
                main.startSize = SourceParticleStartSize * scale;
                main.startSpeed = SourceParticleStartSpeed * scale;
            }
        }
    }
}
