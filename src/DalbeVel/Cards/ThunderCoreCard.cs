/*
 * Turns projectiles into electric charges. Picking the card halves projectile simulation speed,
 * registers the gun with ScreenEdgeBounceHelper and tints shots light blue. The first pick also
 * adds an ElectricBulletEffect to the player and an ElectricBulletMono carrier to
 * gun.objectsToSpawn; later picks only raise the effect's stackCount. Each spawned
 * ElectricBulletMono reads that count once in Start to size its radius and damage, then arms after
 * travelling radius plus 1 unit. Once armed it strikes every 0.15 s at living non-owner players in
 * range with a clear line. Damage is sent only from the owner's client, while the fading
 * LineRenderer arcs, which LightningArcAutoDestroy removes, are drawn on every client.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnboundLib;
using UnboundLib.Cards;
using ClassesManagerReborn;

namespace DalbeVel.Cards
{
    public class ThunderCoreCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // This value is set on the card's setup gun and matches the "+3" Bounces stat line.
            gun.reflects = 3; // +3 отскоков
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Уменьшаем скорость снаряда вдвое
            gun.projectielSimulatonSpeed *= 0.5f;
            
            // Включаем телепорт через стены (от края экрана до края экрана)
            ScreenEdgeBounceHelper.Add(gun);
            
            gun.projectileColor = new Color(0.5f, 0.8f, 1f, 1f);
            
            // Проверяем, есть ли уже ElectricBulletEffect
            ElectricBulletEffect existing = player.gameObject.GetComponent<ElectricBulletEffect>();
            // On later picks only the counter changes. Bullets that are already flying keep the
            // stackCount they read in their own Start.
            if (existing != null)
            {
                existing.stackCount += 1; // +1 стак
            }
            else
            {
                // Добавляем компонент ElectricBulletEffect к игроку
                ElectricBulletEffect electricEffect = player.gameObject.AddComponent<ElectricBulletEffect>();
                // The count is set explicitly even though the field default is already 1, so the
                // first stack never depends on that default.
                electricEffect.stackCount = 1; // Первый стак - значение по умолчанию
                
                // Применяем электрические снаряды
                var spawn = gun.objectsToSpawn.ToList();
                spawn.Add(new ObjectsToSpawn
                {
                    AddToProjectile = new GameObject("A_ElectricBullet", typeof(ElectricBulletMono))
                });
                gun.objectsToSpawn = spawn.ToArray();
            }
            
            // Check if we have both ThunderCore and PhantomCore to unlock ArcField
            ArcFieldHelper.CheckUnlockArcField(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Отключаем телепорт через стены
            ScreenEdgeBounceHelper.Remove(gun);
            
            ElectricBulletEffect electricEffect = player.gameObject.GetComponent<ElectricBulletEffect>();
            if (electricEffect != null)
            {
                // The whole component is destroyed rather than decremented, so all stacks go at
                // once. Bullets spawned afterwards find no ElectricBulletEffect and keep
                // ElectricBulletMono's field defaults.
                UnityEngine.Object.Destroy(electricEffect);
            }
            
            // Check if we should lock ArcField from ThunderCore
            ArcFieldHelper.CheckLockArcField(player, "ThunderCore");
        }

        protected override string GetTitle()
        {
            return "Thunder Core";
        }
        
        protected override string GetDescription()
        {
            return "Shots arc lightning in 3.5m, dealing +5% dmg every 0.15s.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.ThunderCore_Art;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Bounces",
                    amount = "+3",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Projectile Speed",
                    amount = "-50%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
        
        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }

    /// <summary>
    /// Holds the per-player stack count that each ElectricBulletMono reads when it starts.
    /// </summary>
    public class ElectricBulletEffect : MonoBehaviour
    {
        public int stackCount = 1; // Количество стаков карты
    }

    /// <summary>
    /// Fades a LineRenderer's start and end alpha linearly to zero over lifetime seconds, then
    /// destroys its GameObject.
    /// </summary>
    public class LightningArcAutoDestroy : MonoBehaviour
    {
        public float lifetime = 0.15f;
        private LineRenderer lineRenderer;
        /// <summary>
        /// The starting colours are captured once, so each frame scales from the original alpha
        /// instead of compounding on the previous frame's value.
        /// </summary>
        private Color startColorInitial;
        private Color endColorInitial;
        private float timer = 0f;

        private void Start()
        {
            lineRenderer = GetComponent<LineRenderer>();
            if (lineRenderer != null)
            {
                startColorInitial = lineRenderer.startColor;
                endColorInitial = lineRenderer.endColor;
            }
        }

        private void Update()
        {
            timer += Time.deltaTime;
            
            if (lineRenderer != null)
            {
                // Исчезновение с плавным затуханием
                float fadeProgress = 1f - (timer / lifetime);
                
                lineRenderer.startColor = new Color(
                    startColorInitial.r,
                    startColorInitial.g,
                    startColorInitial.b,
                    startColorInitial.a * fadeProgress
                );
                
                lineRenderer.endColor = new Color(
                    endColorInitial.r,
                    endColorInitial.g,
                    endColorInitial.b,
                    endColorInitial.a * fadeProgress
                );
            }
            
            if (timer >= lifetime)
            {
                Destroy(gameObject);
            }
        }
    }

    public class ElectricBulletMono : MonoBehaviour
    {
        /// <summary>
        /// The value is static and shared by all bullets. -1 marks it as not yet computed, and the
        /// first Start fills it in.
        /// </summary>
        private static int wallLayerMask = -1; // Кэшированная маска (ленивая инициализация)
        private ProjectileHit projectile;
        private Player owner;
        private int stackCount = 1;
        private float baseDamageRadius = 3.5f;
        /// <summary>
        /// This default is used only when the owner has no ElectricBulletEffect; otherwise Start
        /// replaces it with baseDamageRadius plus the extra stacks.
        /// </summary>
        private float damageRadius = 3f;
        private float tickInterval = 0.15f;
        private float baseDamageMultiplier = 0.05f;
        private float damageMultiplier = 0.05f;
        private bool isActive = false;
        /// <summary>
        /// Arming also requires the bullet to have travelled past its own radius; see Update.
        /// </summary>
        private float activationDistance = 1.0f; // Минимальное расстояние для активации системы
        private float distanceTraveled = 0f; // Пройденное расстояние
        private float nextTickTime = 0f;
        /// <summary>
        /// This is passed to each arc's LightningArcAutoDestroy.lifetime. At 0.7 s against a 0.15 s
        /// tick, up to about five arcs to the same target can overlap.
        /// </summary>
        private float arcDuration = 0.7f;
        private LineRenderer ambientArc;
        /// <summary>
        /// The material is static, so it is created by the first bullet and shared by every arc and
        /// ambient line. OnDestroy deliberately leaves it alone.
        /// </summary>
        private static Material sharedMaterial; // Один материал на всех
        private float ambientArcTimer = 0f;
        private float ambientArcChangeInterval = 0.1f;
        /// <summary>
        /// The player list is a snapshot taken in Start, so players added to PlayerManager later
        /// are never checked by this bullet.
        /// </summary>
        private Player[] cachedPlayers; // Кэшированный список всех игроков
        private Vector3 lastPosition; // Последняя позиция для расчёта пройденного расстояния

        private void Start()
        {
            // The search goes upward because the ProjectileHit can sit on a parent of the object
            // carrying this component.
            projectile = GetComponentInParent<ProjectileHit>();
            if (projectile != null)
            {
                owner = projectile.ownPlayer;
                
                // Получаем данные о стаках из компонента игрока
                if (owner != null)
                {
                    ElectricBulletEffect effect = owner.gameObject.GetComponent<ElectricBulletEffect>();
                    if (effect != null)
                    {
                        // With 3 stacks the radius is 3.5 + 2 = 5.5 and the multiplier is 0.05 × 3
                        // = 0.15. Mathf.Max keeps a stackCount of 0 or less from shrinking the
                        // radius below 3.5.
                        stackCount = effect.stackCount;
                        
                        // Рассчитываем радиус флуктуации: базовый 3.5 + 1 за каждый стак после первого
                        damageRadius = baseDamageRadius + Mathf.Max(0, stackCount - 1);
                        
                        // Рассчитываем множитель урона: базовый 5% × стаки
                        damageMultiplier = baseDamageMultiplier * stackCount;
                    }
                }
            }
            
            // Создаём/получаем общий материал для всех разрядов
            if (sharedMaterial == null)
            {
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }
            
            // Initialize layer mask only once
            if (wallLayerMask == -1)
            {
                // GetMask returns 0 when none of the named layers exist. In that case the fallback
                // mask hits every layer except the two player layers.
                wallLayerMask = LayerMask.GetMask("Default", "Obstacle", "IgnorePlayer");
                if (wallLayerMask == 0)
                {
                    wallLayerMask = ~LayerMask.GetMask("Player", "PlayerObjectCollider");
                }
            }
            
            // Кэшируем список игроков
            cachedPlayers = PlayerManager.instance.players.ToArray();
            
            // Инициализируем lastPosition
            lastPosition = transform.position;
            
            // Инициализируем nextTickTime
            nextTickTime = Time.time + tickInterval;
            
            // Создаём постоянный маленький разряд для красоты
            CreateAmbientElectricEffect();
        }

        private void Update()
        {
            // Without an owner nothing runs at all, including the ambient jitter.
            if (owner == null) return;
            
            // Считаем пройденное расстояние
            UpdateDistanceTraveled();
            
            // Проверяем, был ли пройден минимальный путь (радиус + расстояние активации)
            if (!isActive && distanceTraveled >= (damageRadius + activationDistance))
            {
                ActivateElectricEffect();
            }
            
            // Because nextTickTime was set in Start, the first discharge normally fires on the
            // same frame the bullet arms.
            if (isActive && Time.time >= nextTickTime)
            {
                DischargeElectricity();
                // The next tick is scheduled from the current time rather than from the previous
                // tick, so a long frame causes at most one discharge and never a burst to catch
                // up.
                nextTickTime = Time.time + tickInterval;
            }
            
            UpdateAmbientEffect();
        }
        
        private void UpdateDistanceTraveled()
        {
            Vector3 currentPosition = transform.position;
            // Distance is summed frame by frame along the path. Any jump in position between
            // frames, such as a wrap across the screen, counts in full.
            float frameDistance = Vector3.Distance(lastPosition, currentPosition);
            distanceTraveled += frameDistance;
            lastPosition = currentPosition;
        }

        private void ActivateElectricEffect()
        {
            isActive = true;
            
            if (ambientArc != null)
            {
                // Arming swaps the faint ambient colours (alpha 0.3/0.2) for brighter ones
                // (0.8/0.6).
                ambientArc.startColor = new Color(0.5f, 0.8f, 1f, 0.8f);
                ambientArc.endColor = new Color(1f, 1f, 1f, 0.6f);
            }
        }

        private void DischargeElectricity()
        {
            // Защита: если owner потерян, пытаемся получить повторно
            if (owner == null && projectile != null)
                owner = projectile.ownPlayer;

            // Получаем урон от выстрела (пулю)
            float baseProjectileDamage = 55f; // урон по умолчанию
            // The fallback of 55 is used when there is no ProjectileHit or its damage is zero or
            // negative.
            if (projectile != null && projectile.damage > 0)
            {
                baseProjectileDamage = projectile.damage;
            }
            
            // Учитываем стаки карты через множитель урона
            float electricDamage = baseProjectileDamage * damageMultiplier;

            // Захватываем позицию флуктуации ДО разряда
            Vector3 fluctuationCenter = transform.position;

            // Радиус разряда зависит от стаков
            float electricityDamageRadius = damageRadius;
            
            // Используем кэшированный список игроков (без аллокаций памяти каждый кадр)
            for (int i = 0; i < cachedPlayers.Length; i++)
            {
                Player player = cachedPlayers[i];
                
                // Проверяем, что игрок жив и активен
                if (player == null || player.data.dead || !player.gameObject.activeInHierarchy)
                    continue;
                
                // НЕ БЬЁМ ВЛАДЕЛЬЦА
                if (player == owner) continue;
                
                // Расстояние от центра флуктуации до игрока
                Vector3 playerPos = player.transform.position;
                // Vector2.Distance ignores z, so only the on-screen separation counts.
                float distance = Vector2.Distance(fluctuationCenter, playerPos);
                
                // Если игрок в пределах радиуса флуктуации
                if (distance <= electricityDamageRadius)
                {
                    // ПРОВЕРЯЕМ ПРЯМУЮ ЛИНИЮ - если стена между флуктуацией и игроком, не бьём
                    if (!HasLineOfSight(fluctuationCenter, playerPos))
                        continue;

                    // Направление от флуктуации к игроку
                    Vector2 hitDirection = (playerPos - fluctuationCenter).normalized;
                    
                    // Наносим электрический урон через нативную систему CallTakeDamage
                    if (owner.data.view.IsMine)
                        player.data.healthHandler.CallTakeDamage(hitDirection * electricDamage, fluctuationCenter, null, owner, true);
                    
                    // Создаём молнию от флуктуации к игроку
                    CreateLightningArc(player, fluctuationCenter);
                }
            }
        }

        private bool HasLineOfSight(Vector3 from, Vector3 to)
        {
            Vector2 direction = (to - from);
            float distance = direction.magnitude;
            
            // Raycast в стены и объекты
            RaycastHit2D hit = Physics2D.Raycast(from, direction.normalized, distance, wallLayerMask);
            
            // A hit on any collider in the mask between the two points counts as blocked.
            return hit.collider == null; // Если ничего нет на пути - прямая видимость
        }

        private void CreateLightningArc(Player target, Vector3 sourcePosition)
        {
            GameObject arcObj = new GameObject($"ElectricArc_{target.playerID}");
            // The arc is not parented to the bullet, so it stays where it was drawn while both the
            // bullet and the target move on.
            arcObj.transform.position = sourcePosition;
            
            LineRenderer arc = arcObj.AddComponent<LineRenderer>();
            arc.startWidth = 0.10f;
            arc.endWidth = 0.05f;
            arc.positionCount = 5;
            arc.material = sharedMaterial; // Используем один общий материал
            
            // Цвета молнии
            arc.startColor = new Color(0.5f, 0.8f, 1f, 1f);
            arc.endColor = new Color(1f, 1f, 1f, 0.7f);
            
            // Отключаем тени для скорости
            arc.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            arc.receiveShadows = false;

            Vector3 start = sourcePosition;
            Vector3 end = target.transform.position;
            
            arc.SetPosition(0, start);
            
            // With 5 points, the 3 inner points sit at t = 0.25, 0.5 and 0.75 along the line. Each
            // is pushed by up to 0.25 units in x and y, while both endpoints stay exact.
            for (int i = 1; i < arc.positionCount - 1; i++)
            {
                float t = (float)i / (arc.positionCount - 1);
                Vector3 pos = Vector3.Lerp(start, end, t);
                pos += (Vector3)UnityEngine.Random.insideUnitCircle * 0.25f; // Размер флуктуации
                arc.SetPosition(i, pos);
            }
            
            arc.SetPosition(arc.positionCount - 1, end);
            
            // Автоудаление через arcDuration
            var autoDestroy = arcObj.AddComponent<LightningArcAutoDestroy>();
            autoDestroy.lifetime = arcDuration;
        }

        private void OnDestroy()
        {
            if (ambientArc != null)
            {
                // The ambient line is a child object, so it would already go with the whole
                // bullet. This call also covers the case where only this component is destroyed.
                Destroy(ambientArc.gameObject);
            }
            // Материал общий, удалять не нужно
        }

        private void CreateAmbientElectricEffect()
        {
            GameObject ambientObj = new GameObject("AmbientElectricArc");
            // The child is placed at the bullet's origin. UpdateAmbientEffect later writes its
            // points as world positions around transform.position.
            ambientObj.transform.SetParent(transform);
            ambientObj.transform.localPosition = Vector3.zero;
            
            ambientArc = ambientObj.AddComponent<LineRenderer>();
            ambientArc.startWidth = 0.08f;
            ambientArc.endWidth = 0.04f;
            ambientArc.positionCount = 4;
            ambientArc.material = sharedMaterial; // Используем один общий материал
            
            ambientArc.startColor = new Color(0.5f, 0.8f, 1f, 0.3f);
            ambientArc.endColor = new Color(1f, 1f, 1f, 0.2f);
            
            // Отключаем тени
            ambientArc.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ambientArc.receiveShadows = false;
        }

        private void UpdateAmbientEffect()
        {
            if (ambientArc == null) return;

            ambientArcTimer += Time.deltaTime;
            if (ambientArcTimer >= ambientArcChangeInterval)
            {
                // The timer is reset to zero rather than reduced by the interval, so any time over
                // 0.1 s is dropped and the redraw rate varies slightly with frame time.
                ambientArcTimer = 0f;
                
                // Флуктуация ambient зависит от количества стаков
                float baseMagnitude = isActive ? 0.4f : 0.2f;
                if (stackCount > 1)
                {
                    // +5% флуктуации за каждый стак после первого
                    baseMagnitude *= Mathf.Pow(1.05f, stackCount - 1);
                }
                
                Vector3 center = transform.position;
                
                for (int i = 0; i < ambientArc.positionCount; i++)
                {
                    float angle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
                    float dist = UnityEngine.Random.Range(baseMagnitude * 0.5f, baseMagnitude);
                    
                    Vector3 offset = new Vector3(
                        Mathf.Cos(angle) * dist,
                        Mathf.Sin(angle) * dist,
                        0f
                    );
                    
                    ambientArc.SetPosition(i, center + offset);
                }
            }
        }
    }
}
