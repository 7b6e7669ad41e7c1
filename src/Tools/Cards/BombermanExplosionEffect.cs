/*
 * Draws the visuals for Bomberman mine explosions and disarms, and supplies a hit surface that
 * stops projectiles. BombermanExplosionEffect.Create first tries to clone the explosion visual
 * spawned by the Overpower card. That visual is looked up once, then kept as a hidden, inactive
 * template with its damage components stripped; each call activates a fresh clone and
 * re-initialises its line effects at the requested radius. If no template can be built, a
 * procedural effect runs instead: a charge phase pulls a ring inward, then a blast phase pushes
 * rings outward, driven from Update by accumulated TimeHandler.deltaTime. BombermanDisarmEffect
 * draws a shrinking ring with a particle burst, and BombermanMineDraw holds the material, sprite
 * and circle helper the effects share.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class BombermanMineProjectileSurface : ProjectileHitSurface
    {
        /// <summary>
        /// Returns HasToStop.HasToStop whatever the hit or projectile is, so every projectile that
        /// reaches this surface is told to stop.
        /// </summary>
        public override HasToStop HitSurface( HitInfo hit, GameObject projectile )
        {
            return ProjectileHitSurface.HasToStop.HasToStop;
        }
    }

    public class BombermanExplosionEffect : MonoBehaviour
    {
        /// <summary>
        /// Hidden template cloned for each explosion; stays null when the lookup failed.
        /// </summary>
        private static GameObject kamikazeVisualPrefab;
        /// <summary>
        /// Set before the lookup runs, so a failed lookup is cached too: once no template is found,
        /// every later explosion uses the procedural fallback without searching again.
        /// </summary>
        private static bool searchedKamikazeVisual;
        private static Material sharedMaterial;

        private LineRenderer shockRing;
        private LineRenderer heatRing;
        private LineRenderer compressionRing;
        private SpriteRenderer flash;
        private SpriteRenderer core;
        private float age;
        private float radius;

        private const float ChargeDuration = 0.16f;
        private const float Duration = 0.72f;

        /// <summary>
        /// Entry point for an explosion at a world position. The procedural object is built only
        /// when no Overpower clone could be made, so the two visuals never appear together.
        /// </summary>
        public static void Create( Vector2 position, float radius )
        {
            if ( TryCreateKamikazeVisual( position, radius ) ) return;

            GameObject effectObject = new GameObject( "BombermanExplosion" );
            effectObject.transform.position = position;
            BombermanExplosionEffect effect = effectObject.AddComponent<BombermanExplosionEffect>();
            effect.radius = radius;
            effect.Build();
        }

        private static bool TryCreateKamikazeVisual( Vector2 position, float radius )
        {
            GameObject prefab = GetKamikazeVisualPrefab();
            if ( prefab == null ) return false;

            // The template is inactive, so the clone starts inactive as well.
            // ConfigureKamikazeVisualInstance switches it on after its line effects have been set
            // up.
            GameObject visual = Object.Instantiate( prefab, position, Quaternion.identity );
            visual.name = "BombermanKamikazeExplosion";
            visual.transform.localScale = Vector3.one;
            ConfigureKamikazeVisualInstance( visual, radius );

            return true;
        }

        private static GameObject GetKamikazeVisualPrefab()
        {
            // Returns the cached template, or null, from the first call onward, so the card search
            // and the clone happen at most once.
            if ( searchedKamikazeVisual ) return kamikazeVisualPrefab;
            searchedKamikazeVisual = true;

            CardInfo overpowerCard = FindCardByName( "overpower" );
            if ( overpowerCard == null )
            {
                DalbeVel.LogWarning( "[Bomberman] Could not find Overpower card visual. Using procedural explosion fallback." );
                return null;
            }

            // Follows the card's stat modifiers to the object it adds to the player, then to that
            // object's SpawnObjects; only the first spawned object is used as the visual.
            SpawnObjects spawnObjects = overpowerCard.GetComponent<CharacterStatModifiers>()?.AddObjectToPlayer?.GetComponent<SpawnObjects>();
            if ( spawnObjects == null || spawnObjects.objectToSpawn == null || spawnObjects.objectToSpawn.Length == 0 || spawnObjects.objectToSpawn[ 0 ] == null )
            {
                DalbeVel.LogWarning( "[Bomberman] Could not get SpawnObjects from Overpower card. Using procedural explosion fallback." );
                return null;
            }

            // The template is created far off-screen, kept across scene loads and deactivated, so
            // it never shows or runs by itself. It exists only to be cloned.
            kamikazeVisualPrefab = Object.Instantiate( spawnObjects.objectToSpawn[ 0 ], new Vector3( 0f, 100000f, 0f ), Quaternion.identity );
            kamikazeVisualPrefab.name = "BombermanKamikazeVisualPrefab";
            Object.DontDestroyOnLoad( kamikazeVisualPrefab );
            kamikazeVisualPrefab.SetActive( false );

            ConfigureKamikazePrefab( kamikazeVisualPrefab );
            DalbeVel.Log( "[Bomberman] Using Overpower/Kamikaze visual prefab." );

            return kamikazeVisualPrefab;
        }

        /// <summary>
        /// Gathers candidate cards from four sources in this order: the private activeCards and
        /// inactiveCards fields read by reflection, CardChoice.instance.cards, and the values in
        /// CardManager.cards. The first card whose name matches wins, so the active list takes
        /// priority.
        /// </summary>
        private static CardInfo FindCardByName( params string[] names )
        {
            IEnumerable<CardInfo> cards = Enumerable.Empty<CardInfo>();

            // If a field cannot be found, GetField returns null and the ?. below skips that source
            // instead of throwing.
            FieldInfo activeField = typeof( UnboundLib.Utils.CardManager ).GetField( "activeCards", BindingFlags.NonPublic | BindingFlags.Static );
            FieldInfo inactiveField = typeof( UnboundLib.Utils.CardManager ).GetField( "inactiveCards", BindingFlags.NonPublic | BindingFlags.Static );

            if ( activeField?.GetValue( null ) is IEnumerable activeCards ) cards = cards.Concat( activeCards.Cast<object>().OfType<CardInfo>() );
            if ( inactiveField?.GetValue( null ) is IEnumerable inactiveCards ) cards = cards.Concat( inactiveCards.Cast<object>().OfType<CardInfo>() );

            if ( CardChoice.instance != null && CardChoice.instance.cards != null ) cards = cards.Concat( CardChoice.instance.cards.Where( card => card != null ) );

            cards = cards.Concat(
                UnboundLib.Utils.CardManager.cards.Values
                    .Where( card => card != null && card.cardInfo != null )
                    .Select( card => card.cardInfo )
            );

            // The match ignores case and spaces on both sides: the card name "Over Power" and the
            // argument "overpower" both become "overpower". The query is lazy, so FirstOrDefault
            // stops at the first match.
            return cards
                .Where( card =>
                {
                    if ( card == null || string.IsNullOrEmpty( card.cardName ) ) return false;
                    string cardName = card.cardName.ToLowerInvariant().Replace( " ", string.Empty );
                    return names.Any( name => cardName == name.ToLowerInvariant().Replace( " ", string.Empty ) );
                } )
                .Distinct()
                .FirstOrDefault();
        }

        /// <summary>
        /// Changes the shared template once, so every clone inherits these settings.
        /// </summary>
        private static void ConfigureKamikazePrefab( GameObject visual )
        {
            if ( visual == null ) return;

            foreach ( var particleSystem in visual.GetComponentsInChildren<ParticleSystem>( true ) )
            {
                var main = particleSystem.main;
                // Overwrites the size, speed, lifetime and colour of every particle system with
                // fixed orange values.
                main.startSize = 0.5f;
                main.startSpeed = 15f;
                main.startLifetime = 2f;
                main.startColor = new Color( 1f, 0.3f, 0f, 1f );
            }

            foreach ( var lineEffect in visual.GetComponentsInChildren<LineEffect>( true ) )
            {
                // With a single colour key, the gradient evaluates to the same orange at every
                // time.
                lineEffect.colorOverTime.colorKeys = new[] { new GradientColorKey( new Color( 1f, 0.4f, 0f, 1f ), 0.3f ) };
                lineEffect.offsetMultiplier = 0f;
                lineEffect.playOnAwake = true;
            }

            // Removes the third child when there are more than two children; the template keeps
            // only its first two.
            if ( visual.transform.childCount > 2 ) Object.DestroyImmediate( visual.transform.GetChild( 2 ).gameObject );
            StripDamageComponents( visual );

            // The template keeps no RemoveAfterSeconds. Each clone gets its own one in
            // ConfigureKamikazeVisualInstance, with seconds set to 1.
            var remove = visual.GetComponent<RemoveAfterSeconds>();
            if ( remove != null ) Object.DestroyImmediate( remove );
        }

        /// <summary>
        /// Prepares one clone: activates it, repeats the strip on the clone, and restarts each line
        /// effect at the given radius.
        /// </summary>
        private static void ConfigureKamikazeVisualInstance( GameObject visual, float radius )
        {
            if ( visual == null ) return;

            visual.SetActive( true );
            StripDamageComponents( visual );

            foreach ( var lineEffect in visual.GetComponentsInChildren<LineEffect>( true ) )
            {
                // radius comes straight from the caller, so the ring size follows the mine's blast
                // radius.
                lineEffect.radius = radius;
                lineEffect.playOnAwake = true;
                // Resets the private inited flag and sets the private startWidth, then calls the
                // private Init through reflection, so the effect re-initialises with the new
                // radius before Play.
                FieldInfo initedField = typeof( LineEffect ).GetField( "inited", BindingFlags.Instance | BindingFlags.NonPublic );
                initedField?.SetValue( lineEffect, false );
                FieldInfo widthField = typeof( LineEffect ).GetField( "startWidth", BindingFlags.Instance | BindingFlags.NonPublic );
                // Width is 85 percent of the radius, with a floor of 0.15. For radius 3 it is
                // 2.55; for radius 0.1 the floor gives 0.15.
                widthField?.SetValue( lineEffect, Mathf.Max( 0.15f, radius * 0.85f ) );
                typeof( LineEffect ).InvokeMember( "Init", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, lineEffect, new object[] { } );
                lineEffect.Play();
            }

            var remove = visual.GetComponent<RemoveAfterSeconds>();
            if ( remove == null ) remove = visual.AddComponent<RemoveAfterSeconds>();
            remove.seconds = 1f;
        }

        /// <summary>
        /// Removes the components that could damage, delay, spawn attacks or follow a player,
        /// leaving only the visuals. DestroyImmediate takes them off at once rather than at the end
        /// of the frame.
        /// </summary>
        private static void StripDamageComponents( GameObject visual )
        {
            if ( visual == null ) return;

            foreach ( var explosion in visual.GetComponentsInChildren<Explosion>( true ) )
            {
                // The hit callback is cleared before the component is destroyed.
                explosion.hitPlayerAction = null;
                Object.DestroyImmediate( explosion );
            }

            foreach ( var overpower in visual.GetComponentsInChildren<Explosion_Overpower>( true ) )
            {
                Object.DestroyImmediate( overpower );
            }

            foreach ( var delay in visual.GetComponentsInChildren<DelayEvent>( true ) )
            {
                Object.DestroyImmediate( delay );
            }

            foreach ( var spawnedAttack in visual.GetComponentsInChildren<SpawnedAttack>( true ) )
            {
                Object.DestroyImmediate( spawnedAttack );
            }

            foreach ( var followPlayer in visual.GetComponentsInChildren<FollowPlayer>( true ) )
            {
                Object.DestroyImmediate( followPlayer );
            }
        }

        /// <summary>
        /// Created on first use and reused by every procedural explosion. It is a separate instance
        /// from BombermanMineDraw.Material, though it uses the same shader.
        /// </summary>
        private static Material SharedMaterial
        {
            get
            {
                if ( sharedMaterial == null )
                {
                    sharedMaterial = new Material( Shader.Find( "Sprites/Default" ) );
                }

                return sharedMaterial;
            }
        }

        /// <summary>
        /// Builds the procedural effect. Sorting orders stack the parts: flash at 149, heat ring at
        /// 150, shock ring and particles at 151, compression ring at 152, core at 153. The object
        /// destroys itself 0.87 s after creation, 0.15 s after the animation ends.
        /// </summary>
        private void Build()
        {
            compressionRing = CreateRing( "Compression", radius * 0.75f, new Color( 1f, 0.55f, 0.06f, 0.75f ), 0.055f, 152 );
            shockRing = CreateRing( "Shockwave", 0.08f, new Color( 1f, 0.75f, 0.12f, 0.95f ), 0.13f, 151 );
            heatRing = CreateRing( "HeatFront", 0.04f, new Color( 1f, 0.16f, 0.02f, 0.65f ), 0.22f, 150 );
            core = CreateCore();
            flash = CreateFlash();
            CreateParticles();
            Destroy( gameObject, Duration + 0.15f );
        }

        private void Update()
        {
            // Update runs the phases by elapsed time. During the first 0.16 s it runs the charge;
            // after that it runs the blast. At age 0.44, blast progress is (0.44 − 0.16) / 0.56 =
            // 0.5. After 0.72 s progress stays at 1, so the last state holds until the object is
            // destroyed.
            age += TimeHandler.deltaTime;
            float chargeProgress = Mathf.Clamp01( age / ChargeDuration );
            float blastProgress = Mathf.Clamp01( ( age - ChargeDuration ) / ( Duration - ChargeDuration ) );

            if ( age < ChargeDuration )
            {
                UpdateCharge( chargeProgress );
            }
            else
            {
                UpdateBlast( blastProgress );
            }
        }

        /// <summary>
        /// Charge phase. The cubic ease-in keeps the inward pull slow at first: with radius 4 and t
        /// = 0.5, eased is 0.125 and the compression ring goes from 3 to 3 − 2.86 × 0.125 ≈ 2.64.
        /// </summary>
        private void UpdateCharge( float t )
        {
            float eased = EaseIn( t );

            if ( compressionRing != null )
            {
                BombermanMineDraw.DrawRing( compressionRing, Mathf.Lerp( radius * 0.75f, 0.14f, eased ) );
                Color color = new Color( 1f, 0.5f, 0.04f, Mathf.Lerp( 0.05f, 0.9f, t ) );
                compressionRing.startColor = color;
                compressionRing.endColor = color;
                compressionRing.startWidth = Mathf.Lerp( 0.035f, 0.11f, t );
                compressionRing.endWidth = compressionRing.startWidth;
            }

            if ( flash != null )
            {
                float scale = Mathf.Lerp( radius * 0.55f, 0.18f, eased );
                flash.transform.localScale = new Vector3( scale, scale, 1f );
                flash.color = new Color( 1f, 0.45f, 0.04f, Mathf.Lerp( 0.1f, 0.55f, t ) );
            }

            if ( core != null )
            {
                // PingPong(age × 24) completes one up-and-down cycle every 1/12 s, so the core
                // pulses about twice during the 0.16 s charge.
                float wave = Mathf.PingPong( age * 24f, 1f );
                float coreScale = Mathf.Lerp( 0.15f, 0.34f, wave );
                core.transform.localScale = new Vector3( coreScale, coreScale, 1f );
                core.color = new Color( 1f, Mathf.Lerp( 0.45f, 0.95f, wave ), 0.12f, Mathf.Lerp( 0.75f, 1f, t ) );
            }

            // Shock and heat rings are hidden on every charge frame and shown again at the start
            // of the blast.
            SetRingVisible( shockRing, false );
            SetRingVisible( heatRing, false );
        }

        /// <summary>
        /// Blast phase. The cubic ease-out makes the rings spread fast and then slow down. With
        /// radius 4 and t = 0.5, eased is 0.875 and the shock ring reaches 0.1 + 3.9 × 0.875 ≈
        /// 3.51. Alpha and width fade linearly with t.
        /// </summary>
        private void UpdateBlast( float t )
        {
            float eased = EaseOut( t );
            SetRingVisible( shockRing, true );
            SetRingVisible( heatRing, true );

            if ( compressionRing != null )
            {
                Color color = new Color( 1f, 0.85f, 0.35f, Mathf.Lerp( 0.45f, 0f, t ) );
                compressionRing.startColor = color;
                compressionRing.endColor = color;
                compressionRing.startWidth = Mathf.Lerp( 0.16f, 0.02f, t );
                compressionRing.endWidth = compressionRing.startWidth;
                // The compression ring restarts small at 0.08 and grows only to 35 percent of the
                // radius, staying inside the shock ring.
                BombermanMineDraw.DrawRing( compressionRing, Mathf.Lerp( 0.08f, radius * 0.35f, eased ) );
            }

            if ( shockRing != null )
            {
                BombermanMineDraw.DrawRing( shockRing, Mathf.Lerp( 0.1f, radius, eased ) );
                Color color = new Color( 1f, Mathf.Lerp( 0.85f, 0.08f, t ), 0.02f, Mathf.Lerp( 1f, 0f, t ) );
                shockRing.startColor = color;
                shockRing.endColor = color;
                shockRing.startWidth = Mathf.Lerp( 0.18f, 0.025f, t );
                shockRing.endWidth = shockRing.startWidth;
            }

            if ( heatRing != null )
            {
                // Heat-ring progress runs 15 percent faster and is clamped, so it reaches 92
                // percent of the radius at t ≈ 0.87, while the other parts are still fading.
                BombermanMineDraw.DrawRing( heatRing, Mathf.Lerp( 0.25f, radius * 0.92f, EaseOut( Mathf.Clamp01( t * 1.15f ) ) ) );
                Color color = new Color( 1f, 0.18f, 0.02f, Mathf.Lerp( 0.55f, 0f, t ) );
                heatRing.startColor = color;
                heatRing.endColor = color;
                heatRing.startWidth = Mathf.Lerp( 0.28f, 0.04f, t );
                heatRing.endWidth = heatRing.startWidth;
            }

            if ( flash != null )
            {
                float scale = Mathf.Lerp( radius * 0.45f, radius * 1.05f, eased );
                flash.transform.localScale = new Vector3( scale, scale, 1f );
                flash.color = new Color( 1f, 0.65f, 0.08f, Mathf.Lerp( 0.72f, 0f, t ) );
            }

            if ( core != null )
            {
                float scale = Mathf.Lerp( 0.38f, 0.05f, t );
                core.transform.localScale = new Vector3( scale, scale, 1f );
                core.color = new Color( 1f, 0.95f, 0.22f, Mathf.Lerp( 1f, 0f, t ) );
            }
        }

        /// <summary>
        /// Each ring is a looped line renderer in local space under the effect. It is drawn as a
        /// circle of startRadius right away, so it looks correct before the first Update.
        /// </summary>
        private LineRenderer CreateRing( string name, float startRadius, Color color, float width, int order )
        {
            GameObject ringObject = new GameObject( name );
            ringObject.transform.SetParent( transform, false );
            LineRenderer line = ringObject.AddComponent<LineRenderer>();
            line.material = SharedMaterial;
            line.useWorldSpace = false;
            line.loop = true;
            // 72 points means a 5-degree step between neighbouring points on the circle.
            line.positionCount = 72;
            line.startWidth = width;
            line.endWidth = width;
            line.startColor = color;
            line.endColor = color;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = order;
            BombermanMineDraw.DrawRing( line, startRadius );
            return line;
        }

        /// <summary>
        /// Small bright centre sprite, resized and recoloured each frame by the phase methods.
        /// </summary>
        private SpriteRenderer CreateCore()
        {
            GameObject coreObject = new GameObject( "Core" );
            coreObject.transform.SetParent( transform, false );
            SpriteRenderer renderer = coreObject.AddComponent<SpriteRenderer>();
            renderer.sprite = BombermanMineDraw.Sprite;
            renderer.material = SharedMaterial;
            renderer.color = new Color( 1f, 0.9f, 0.16f, 0.9f );
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 153;
            renderer.transform.localScale = new Vector3( 0.18f, 0.18f, 1f );
            return renderer;
        }

        /// <summary>
        /// Wide glow sprite behind the rings; the charge shrinks it and the blast expands and fades
        /// it.
        /// </summary>
        private SpriteRenderer CreateFlash()
        {
            GameObject flashObject = new GameObject( "Flash" );
            flashObject.transform.SetParent( transform, false );
            SpriteRenderer renderer = flashObject.AddComponent<SpriteRenderer>();
            renderer.sprite = BombermanMineDraw.Sprite;
            renderer.material = SharedMaterial;
            renderer.color = new Color( 1f, 0.55f, 0.08f, 0.65f );
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 149;
            renderer.transform.localScale = new Vector3( 0.75f, 0.75f, 1f );
            return renderer;
        }

        private static void SetRingVisible( LineRenderer line, bool visible )
        {
            if ( line != null ) line.enabled = visible;
        }

        /// <summary>
        /// One-shot burst. startDelay equals ChargeDuration, so the particles appear exactly when
        /// the blast phase begins.
        /// </summary>
        private void CreateParticles()
        {
            GameObject particleObject = new GameObject( "BlastParticles" );
            particleObject.transform.SetParent( transform, false );
            ParticleSystem ps = particleObject.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.loop = false;
            main.startDelay = ChargeDuration;
            main.startLifetime = new ParticleSystem.MinMaxCurve( 0.28f, 0.6f );
            // Speed scales with the radius: with radius 4, particles leave at 8.4 to 17.6 units
            // per second.
            main.startSpeed = new ParticleSystem.MinMaxCurve( radius * 2.1f, radius * 4.4f );
            main.startSize = new ParticleSystem.MinMaxCurve( 0.04f, 0.13f );
            main.startColor = new ParticleSystem.MinMaxGradient( new Color( 1f, 0.58f, 0.05f, 1f ), new Color( 0.22f, 0.12f, 0.08f, 0.65f ) );
            // World simulation space keeps particles in place after they are emitted, even if the
            // parent moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 160;

            var emission = ps.emission;
            emission.rateOverTime = 0f;
            // Continuous emission is off; a single burst of 70 to 95 particles fires, within the
            // 160-particle cap.
            emission.SetBursts( new[] { new ParticleSystem.Burst( 0f, 70, 95 ) } );

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.2f;

            // Adding a ParticleSystem also adds its ParticleSystemRenderer, so GetComponent finds
            // it here.
            ParticleSystemRenderer renderer = particleObject.GetComponent<ParticleSystemRenderer>();
            renderer.material = SharedMaterial;
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 151;
            ps.Play();
        }

        /// <summary>
        /// Cubic ease-out: t = 0.5 gives 0.875. It maps 0 to 0 and 1 to 1.
        /// </summary>
        private static float EaseOut( float t )
        {
            return 1f - Mathf.Pow( 1f - t, 3f );
        }

        /// <summary>
        /// Cubic ease-in: t = 0.5 gives 0.125. It maps 0 to 0 and 1 to 1.
        /// </summary>
        private static float EaseIn( float t )
        {
            return t * t * t;
        }
    }

    /// <summary>
    /// Short disarm effect: a blue ring that collapses toward the centre and fades, with a small
    /// burst of particles. It destroys itself 0.55 s after creation.
    /// </summary>
    public class BombermanDisarmEffect : MonoBehaviour
    {
        private LineRenderer ring;
        private float age;
        private const float Duration = 0.45f;

        /// <summary>
        /// Build runs right after AddComponent, before any Update, so ring is set by the time
        /// Update reads it.
        /// </summary>
        public static void Create( Vector2 position )
        {
            GameObject effectObject = new GameObject( "BombermanDisarm" );
            effectObject.transform.position = position;
            BombermanDisarmEffect effect = effectObject.AddComponent<BombermanDisarmEffect>();
            effect.Build();
        }

        private void Build()
        {
            // The ring lives on the root object itself, not on a child, and uses the material
            // shared through BombermanMineDraw.
            ring = gameObject.AddComponent<LineRenderer>();
            ring.material = BombermanMineDraw.Material;
            ring.useWorldSpace = false;
            ring.loop = true;
            ring.positionCount = 48;
            ring.startWidth = 0.07f;
            ring.endWidth = 0.07f;
            ring.sortingLayerName = "MostFront";
            ring.sortingOrder = 145;
            CreateParticles();
            Destroy( gameObject, Duration + 0.1f );
        }

        private void Update()
        {
            // Progress is elapsed time over 0.45 s, clamped. At age 0.225 the ring radius is
            // lerp(0.9, 0.08, 0.5) = 0.49, at half opacity.
            age += TimeHandler.deltaTime;
            float progress = Mathf.Clamp01( age / Duration );
            BombermanMineDraw.DrawRing( ring, Mathf.Lerp( 0.9f, 0.08f, progress ) );
            Color color = new Color( 0.5f, 0.75f, 1f, 1f - progress );
            ring.startColor = color;
            ring.endColor = color;
        }

        private void CreateParticles()
        {
            GameObject particleObject = new GameObject( "DisarmParticles" );
            particleObject.transform.SetParent( transform, false );
            ParticleSystem ps = particleObject.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.loop = false;
            // Particle lifetimes reach up to the effect's duration, so the last particles fade
            // just before the object is destroyed.
            main.startLifetime = new ParticleSystem.MinMaxCurve( 0.2f, Duration );
            main.startSpeed = new ParticleSystem.MinMaxCurve( 0.5f, 1.8f );
            main.startSize = new ParticleSystem.MinMaxCurve( 0.035f, 0.09f );
            main.startColor = new ParticleSystem.MinMaxGradient( new Color( 0.45f, 0.75f, 1f, 0.9f ), new Color( 0.35f, 0.35f, 0.4f, 0.65f ) );
            main.simulationSpace = ParticleSystemSimulationSpace.World;

            var emission = ps.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts( new[] { new ParticleSystem.Burst( 0f, 20, 30 ) } );

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.35f;

            ParticleSystemRenderer renderer = particleObject.GetComponent<ParticleSystemRenderer>();
            renderer.material = BombermanMineDraw.Material;
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 146;
            ps.Play();
        }
    }

    /// <summary>
    /// Shared drawing helpers. The material and sprite are created lazily and reused by every
    /// caller.
    /// </summary>
    internal static class BombermanMineDraw
    {
        private static Material material;
        private static Sprite sprite;

        public static Material Material
        {
            get
            {
                if ( material == null )
                {
                    material = new Material( Shader.Find( "Sprites/Default" ) );
                }

                return material;
            }
        }

        /// <summary>
        /// A 1×1 white texture at 32 pixels per unit gives a sprite 1/32 of a unit wide, centred on
        /// its pivot; renderers tint it through their colour.
        /// </summary>
        public static Sprite Sprite
        {
            get
            {
                if ( sprite == null )
                {
                    Texture2D texture = new Texture2D( 1, 1, TextureFormat.RGBA32, false );
                    texture.SetPixel( 0, 0, Color.white );
                    texture.Apply();
                    sprite = Sprite.Create( texture, new Rect( 0f, 0f, 1f, 1f ), new Vector2( 0.5f, 0.5f ), 32f );
                }

                return sprite;
            }
        }

        /// <summary>
        /// Fills every existing position of the line with evenly spaced points on a circle of the
        /// given radius. With 72 points the angles step by 5 degrees; the line's loop setting joins
        /// the last point back to the first. A null line or zero positions draws nothing.
        /// </summary>
        public static void DrawRing( LineRenderer line, float radius )
        {
            if ( line == null ) return;

            int count = line.positionCount;
            for ( int i = 0; i < count; i++ )
            {
                float angle = i / (float)count * Mathf.PI * 2f;
                line.SetPosition( i, new Vector3( Mathf.Cos( angle ) * radius, Mathf.Sin( angle ) * radius, 0f ) );
            }
        }
    }
}
