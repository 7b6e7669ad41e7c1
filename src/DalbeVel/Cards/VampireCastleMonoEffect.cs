/*
 * Temporary buff built on ModdingUtils' ReversibleEffect. OnStart writes lifesteal and 1.25×
 * health, bullet-speed and damage multipliers into the base class's modifier objects, then starts
 * a purple particle rain above the player. Disabling the component calls the base Destroy, and
 * OnOnDestroy removes the particle object.
 */
using ModdingUtils.MonoBehaviours;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class VampireCastleMono : ReversibleEffect
    {
        private GameObject effectsRoot;

        public override void OnStart()
        {
            // Lifesteal is assigned outright, while the three multipliers are multiplied into
            // whatever those modifiers already hold.
            characterStatModifiersModifier.lifeSteal_add = 0.75f;
            characterDataModifier.maxHealth_mult *= 1.25f;
            gunStatModifier.projectileSpeed_mult *= 1.25f;
            gunStatModifier.damage_mult *= 1.25f;
            
            ApplyVisuals();
        }

        private void ApplyVisuals()
        {
            // Stops the rain from being built twice.
            if (effectsRoot != null) return;

            effectsRoot = new GameObject("VampireCastleEffects");
            effectsRoot.transform.SetParent(player.transform);
            effectsRoot.transform.localPosition = Vector3.zero;

            // Particle sizes and the emitter radius follow the player's x scale; a scale of 2, for
            // example, gives start sizes of 0.4 to 0.7 and a radius of 1.6.
            float scaleMultiplier = player.transform.localScale.x;

            // Uses Sprites/Default if the Particles/Additive shader cannot be found.
            var material = Shader.Find("Particles/Additive") != null 
                ? new Material(Shader.Find("Particles/Additive"))
                : new Material(Shader.Find("Sprites/Default"));
            
            material.mainTexture = CreateSoftCircleTexture();

            var rainObj = new GameObject("Rain");
            rainObj.transform.SetParent(effectsRoot.transform);
            rainObj.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            
            var rainParticles = rainObj.AddComponent<ParticleSystem>();
            var rainMain = rainParticles.main;
            rainMain.loop = true;
            rainMain.playOnAwake = false;
            rainMain.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 0.8f);
            // With zero start speed the drops only fall, pulled by the 1.5 gravity modifier;
            // playOnAwake is off, so emission starts at the explicit Play below.
            rainMain.startSpeed = 0f; 
            rainMain.startSize = new ParticleSystem.MinMaxCurve(0.2f * scaleMultiplier, 0.35f * scaleMultiplier);
            rainMain.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.6f, 0f, 0.9f, 1f),
                new Color(1f, 0.3f, 1f, 1f)
            );
            // In world space, drops already emitted stay where they are when the player moves.
            rainMain.simulationSpace = ParticleSystemSimulationSpace.World;
            rainMain.gravityModifier = 1.5f;
            // At 120 per second and lifetimes of up to 0.8 s, about 96 drops are alive at once,
            // well below the cap of 300.
            rainMain.maxParticles = 300;

            var rainEmission = rainParticles.emission;
            rainEmission.rateOverTime = 120f;

            var rainShape = rainParticles.shape;
            rainShape.shapeType = ParticleSystemShapeType.Circle;
            rainShape.rotation = new Vector3(-90f, 0f, 0f);
            rainShape.radius = 0.8f * scaleMultiplier;

            var sizeOverLifetime = rainParticles.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // Each drop grows from nothing to full size over the first 15% of its life, holds
            // until 85%, then shrinks to 20%; the alpha keys below fade it in and out the same
            // way.
            var curve = new AnimationCurve(
                new Keyframe(0f, 0f),
                new Keyframe(0.15f, 1f),
                new Keyframe(0.85f, 1f),
                new Keyframe(1f, 0.2f)
            );
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, curve);

            var colorOverLifetime = rainParticles.colorOverLifetime;
            colorOverLifetime.enabled = true;
            
            var gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(new Color(1f, 0.4f, 1f), 0f),
                    new GradientColorKey(new Color(0.6f, 0f, 0.8f), 0.5f),
                    new GradientColorKey(new Color(0.3f, 0f, 0.4f), 1f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.9f, 0.15f),
                    new GradientAlphaKey(0.8f, 0.7f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            colorOverLifetime.color = gradient;

            var rainParticleRenderer = rainObj.GetComponent<ParticleSystemRenderer>();
            rainParticleRenderer.sortingLayerName = "MostFront";
            // Within MostFront, -100 draws behind anything with a higher order, such as the 99 to
            // 102 used by the TrafficLightDebuff markers.
            rainParticleRenderer.sortingOrder = -100;
            rainParticleRenderer.material = material;

            rainParticles.Play();
        }

        private static Texture2D CreateSoftCircleTexture()
        {
            // Alpha is (1 − d/16)², clamped, where d is measured from each pixel centre; a pixel 8
            // units from the middle gets 0.25, and the corners get 0. The colour is white, so
            // startColor and the gradient supply the tint.
            var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            float center = 16f;
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(center, center)) / center;
                    float alpha = Mathf.Clamp01(1f - dist);
                    alpha = alpha * alpha;
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            tex.Apply();
            return tex;
        }

        private void RemoveVisuals()
        {
            if (effectsRoot != null)
            {
                Object.Destroy(effectsRoot);
                effectsRoot = null;
            }
        }

        public override void OnOnDisable() => Destroy();

        public override void OnOnDestroy() => RemoveVisuals();
    }
}
