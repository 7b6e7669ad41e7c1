using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;

namespace DalbeVel.Effects
{
    /// <summary>
    /// Компонент дуги стальной паутины - постоянное AoE поле вокруг танка
    /// </summary>
    public class ArcFieldMono : MonoBehaviour
    {
        // ============================================================
        // ПАРАМЕТРЫ ЗОНЫ ПОРАЖЕНИЯ
        // ============================================================
        // Дополнительный радиус поражения (в дополнение к размеру танка)
        private const float RADIUS_BONUS = 3f;               // +3 единицы к размеру танка
        // ============================================================

        private Player player;
        /// <summary>
        /// Damage field around the owner. Every TICK_INTERVAL the owning client damages living,
        /// playing enemies in range and in line of sight, and each hit draws a lightning arc on all
        /// clients.
        /// </summary>
        private CharacterData data;
        private PhotonView view;

        // Система поражения
        private const float MAX_HEALTH_DAMAGE_MULTIPLIER = 0.01f; // 1% от ХП цели
        /// <summary>
        /// At one tick per 0.15 s and 1% per tick, a target standing in range loses about 6.7% of
        /// max HP per second.
        /// </summary>
        private const float TICK_INTERVAL = 0.15f; // Урон каждые 0.15 секунды
        private const float ARC_DURATION = 0.15f; // Длительность визуальной дуги
        private float nextTickTime = 0f;
        private float currentRadius = 0f;
        
        // Оптимизация: кэширование списка всех игроков
        private Player[] cachedPlayers;
        private float lastPlayerCacheTime = 0f;
        private const float PLAYER_CACHE_INTERVAL = 0.5f; // Обновляем кэш раз в 0.5 секунды
        
        // Общая маска материала для всех линий (оптимизация производительности)
        private static Material sharedMaterial;
        
        // Постоянные фоновые дуги
        private const int AMBIENT_ARC_COUNT = 4; // Количество постоянных дуг вокруг танка
        private List<LineRenderer> ambientArcs = new List<LineRenderer>();
        private float lastAmbientUpdate = 0f;
        private float ambientUpdateInterval = 0.07f; // Обновляем дуги каждые 0.07 секунды

        void Start()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            // view is taken through player.data. If it is null, the owner check fails and this
            // instance never deals damage.
            view = player?.data?.view;

            // Инициализируем общую маску материала один раз
            if (sharedMaterial == null)
            {
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }

            // Кэшируем маску слоев стен/препятствий один раз
            if (!wallLayerMaskInitialized)
            {
                // Маска для проверки ТОЛЬКО стен и препятствий (без игроков, пуль и других объектов)
                wallLayerMask = LayerMask.GetMask("Default", "Obstacle", "IgnorePlayer");
                // GetMask returns 0 when none of those layer names exist. The fallback then hits
                // every layer except the two player layers.
                if (wallLayerMask == 0)
                {
                    // Если специфичные слои не найдены, используем все кроме Player
                    wallLayerMask = ~LayerMask.GetMask("Player", "PlayerObjectCollider");
                }
                // The mask is static and computed once by the first instance to start. Every later
                // instance reuses it.
                wallLayerMaskInitialized = true;
            }

            // Инициализируем всех игроков сразу
            UpdatePlayerCache();
            
            // The first damage tick comes one interval after Start, not immediately.
            nextTickTime = Time.time + TICK_INTERVAL;

            // Создаем постоянные фоновые дуги
            CreateAmbientArcs();
        }

        void Update()
        {
            if (player == null || data == null) return;

            // Проверяем состояние
            if (!data.isPlaying || data.dead)
                return;

            // Обновляем радиус от размера танка
            UpdateRadius();

            // Обновляем кэш игроков раз в 0.5 секунды
            if (Time.time - lastPlayerCacheTime > PLAYER_CACHE_INTERVAL)
            {
                UpdatePlayerCache();
            }

            // Обновляем постоянные фоновые дуги
            UpdateAmbientArcs();

            // Тикаем урон каждые TICK_INTERVAL
            if (Time.time >= nextTickTime)
            {
                // All clients advance the tick timer. Only the owner applies damage and sends the
                // arc RPC, so each hit happens once.
                if (view != null && view.IsMine)
                {
                    DamageNearbyEnemies();
                }
                // The next tick is set from now rather than added to the old time, so a long frame
                // delays ticks instead of firing several at once.
                nextTickTime = Time.time + TICK_INTERVAL;
            }
        }

        /// <summary>
        /// The radius is the larger of sizeMultiplier and the transform's x/y scale, plus
        /// RADIUS_BONUS. For example, a multiplier of 1.2 at scale 1 gives 4.2.
        /// </summary>
        private void UpdateRadius()
        {
            // Радиус = размер игрока + дополнительное поле
            float playerSize = 1f;
            if (data.stats != null)
            {
                playerSize = data.stats.sizeMultiplier;
            }

            float scaleRadius = Mathf.Max(transform.localScale.x, transform.localScale.y);
            if (scaleRadius > playerSize)
            {
                playerSize = scaleRadius;
            }

            // Устанавливаем радиус = размер танка + дополнительное поле
            currentRadius = playerSize + RADIUS_BONUS;
        }

        /// <summary>
        /// Обновляет кэш всех игроков
        /// </summary>
        private void UpdatePlayerCache()
        {
            if (PlayerManager.instance != null && PlayerManager.instance.players != null)
            {
                // This is a snapshot, so players who join or leave show up at most 0.5 s late. If
                // the manager is missing the old array is kept, but the time is still stamped.
                cachedPlayers = PlayerManager.instance.players.ToArray();
            }
            lastPlayerCacheTime = Time.time;
        }

        private void DamageNearbyEnemies()
        {
            if (cachedPlayers == null) return;

            Vector3 ownerPosition = transform.position;

            // Используем кэшированный список вместо вызова ToArray() каждый раз
            for (int i = 0; i < cachedPlayers.Length; i++)
            {
                Player targetPlayer = cachedPlayers[i];
                
                // Проверяем валидность цели
                if (!IsValidTarget(targetPlayer)) continue;

                Vector3 targetPosition = targetPlayer.transform.position;
                // Vector2.Distance ignores z, so range is measured in the 2D plane only.
                float distance = Vector2.Distance(ownerPosition, targetPosition);

                // Проверяем, находится ли враг в радиусе
                if (distance <= currentRadius)
                {
                    // Стены и препятствия между владельцем и целью блокируют урон
                    if (!HasLineOfSight(ownerPosition, targetPosition)) continue;

                    // Наносим урон: 1% от макс HP
                    float damageAmount = targetPlayer.data.maxHealth * MAX_HEALTH_DAMAGE_MULTIPLIER;
                    
                    // Вычисляем направление от владельца к цели
                    Vector2 damageDirection = (targetPosition - ownerPosition).normalized;
                    
                    targetPlayer.data.healthHandler.CallTakeDamage(
                        damageDirection * damageAmount, // Направление от владельца к цели
                        ownerPosition, // Позиция владельца
                        null,
                        player,
                        true // Смертельный урон
                    );

                    // Визуальный эффект: искра на цели
                    NetworkingManager.RPC(typeof(ArcFieldMono), nameof(RPCA_CreateLightningArc), player.playerID, targetPlayer.playerID);
                }
            }
        }

        private bool IsValidTarget(Player targetPlayer)
        {
            if (targetPlayer == null) return false;
            if (targetPlayer.playerID == player.playerID) return false; // НЕ наносим урон владельцу
            if (targetPlayer.teamID == player.teamID) return false; // НЕ наносим урон союзникам
            if (targetPlayer.data == null) return false;
            if (targetPlayer.data.dead) return false;
            if (!targetPlayer.data.isPlaying) return false;

            return true;
        }

        /// <summary>
        /// Проверяет, есть ли прямая видимость между двумя точками (без стен)
        /// </summary>
        private bool HasLineOfSight(Vector3 from, Vector3 to)
        {
            Vector2 direction = to - from;
            float distance = direction.magnitude;

            // Используем кэшированную маску стен
            RaycastHit2D hit = Physics2D.Raycast(from, direction.normalized, distance, wallLayerMask);

            // Если луч ничего не задел до цели - есть прямая видимость
            return hit.collider == null;
        }

        /// <summary>
        /// RPC для создания визуального молнии между игроком и целью
        /// </summary>
        [UnboundRPC]
        public static void RPCA_CreateLightningArc(int ownerPlayerID, int targetPlayerID)
        {
            // Find returns null for an ID not in the list, and the arc is then skipped.
            Player ownerPlayer = PlayerManager.instance.players.Find(p => p.playerID == ownerPlayerID);
            Player targetPlayer = PlayerManager.instance.players.Find(p => p.playerID == targetPlayerID);

            if (ownerPlayer == null || targetPlayer == null) return;

            // Создаем визуальный эффект молнии
            CreateLightningArcVisual(
                ownerPlayer.transform.position,
                targetPlayer.transform.position
            );
            
            // Усиливаем фоновые дуги владельца
            ArcFieldMono arcField = ownerPlayer.GetComponent<ArcFieldMono>();
            if (arcField != null)
            {
                arcField.BoostAmbientArcs();
            }
        }

        /// <summary>
        /// Создает визуальный эффект молнии/дуги
        /// </summary>
        private static void CreateLightningArcVisual(Vector3 start, Vector3 end)
        {
            GameObject arcObj = new GameObject("ArcField_Lightning");
            arcObj.transform.position = start;

            LineRenderer line = arcObj.AddComponent<LineRenderer>();
            line.startWidth = 0.12f;
            line.endWidth = 0.05f;
            line.positionCount = 5;

            // Инициализируем общую маску материала (одна для всех объектов)
            if (sharedMaterial == null)
            {
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }
            line.material = sharedMaterial;
            line.startColor = new Color(0.4f, 0.75f, 1f, 1f); // Ярко-синий
            line.endColor = new Color(0.85f, 0.95f, 1f, 0.8f); // Светло-синий
            
            // Убираем тени
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;

            // Создаем зигзагообразную линию (молнию)
            line.SetPosition(0, start);

            for (int i = 1; i < line.positionCount - 1; i++)
            {
                float t = (float)i / (float)(line.positionCount - 1);
                Vector3 point = Vector3.Lerp(start, end, t);
                // Добавляем случайное отклонение для зигзага
                point += (Vector3)Random.insideUnitCircle * 0.35f;
                line.SetPosition(i, point);
            }

            line.SetPosition(line.positionCount - 1, end);

            // Автоматическое удаление
            ArcFieldLightningDestroy destroy = arcObj.AddComponent<ArcFieldLightningDestroy>();
            destroy.lifetime = ARC_DURATION;
        }

        /// <summary>
        /// Создает постоянные фоновые дуги вокруг танка
        /// </summary>
        private void CreateAmbientArcs()
        {
            for (int i = 0; i < AMBIENT_ARC_COUNT; i++)
            {
                GameObject arcObj = new GameObject($"ArcField_Ambient_{i}");
                arcObj.transform.SetParent(transform);
                arcObj.transform.localPosition = Vector3.zero;

                LineRenderer line = arcObj.AddComponent<LineRenderer>();
                line.startWidth = 0.06f;
                line.endWidth = 0.02f;
                line.positionCount = 3; // Меньше сегментов для производительности

                // Используем общую маску материала
                line.material = sharedMaterial;
                line.startColor = new Color(0.5f, 0.8f, 1f, 0.5f); // Полупрозрачный синий
                line.endColor = new Color(0.85f, 0.95f, 1f, 0.25f);
                
                // Убираем тени
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;

                ambientArcs.Add(line);
            }
        }

        /// <summary>
        /// Обновляет позиции постоянных фоновых дуг
        /// </summary>
        private void UpdateAmbientArcs()
        {
            // The ambient arcs are redrawn at most every 0.07 s, about 14 times per second.
            if (Time.time - lastAmbientUpdate < ambientUpdateInterval) return;
            lastAmbientUpdate = Time.time;

            Vector3 center = transform.position;
            // Чуть больше радиуса игрока (радиус тени игрока ~1.0)
            float maxRadius = Mathf.Min(1.2f, currentRadius * 0.2f);

            for (int i = 0; i < ambientArcs.Count; i++)
            {
                LineRenderer line = ambientArcs[i];
                if (line == null) continue;

                for (int segment = 0; segment < line.positionCount; segment++)
                {
                    // Случайная точка в небольшом кольце вокруг игрока
                    float segmentAngle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
                    float segmentOffset = Random.Range(maxRadius * 0.4f, maxRadius); // Ограниченный радиус
                    
                    Vector3 segmentPos = new Vector3(
                        Mathf.Cos(segmentAngle) * segmentOffset,
                        Mathf.Sin(segmentAngle) * segmentOffset,
                        0f
                    );

                    line.SetPosition(segment, center + segmentPos);
                }
            }
        }

        /// <summary>
        /// Временно увеличивает яркость и толщину фоновых дуг при попадании
        /// </summary>
        private void BoostAmbientArcs()
        {
            for (int i = 0; i < ambientArcs.Count; i++)
            {
                LineRenderer line = ambientArcs[i];
                if (line == null) continue;

                // Увеличиваем яркость и толщину
                line.startColor = new Color(0.5f, 0.85f, 1f, 0.95f);
                line.endColor = new Color(0.9f, 0.95f, 1f, 0.75f);
                line.startWidth = 0.1f;
            }

            // Возвращаем обратно через 0.12 секунды
            Invoke("ResetAmbientArcs", 0.12f);
        }

        /// <summary>
        /// Сбрасывает яркость и толщину фоновых дуг до нормальных значений
        /// </summary>
        private void ResetAmbientArcs()
        {
            for (int i = 0; i < ambientArcs.Count; i++)
            {
                LineRenderer line = ambientArcs[i];
                if (line == null) continue;

                // Возвращаем обычную яркость и толщину
                line.startColor = new Color(0.5f, 0.8f, 1f, 0.5f);
                line.endColor = new Color(0.85f, 0.95f, 1f, 0.25f);
                line.startWidth = 0.06f;
            }
        }

        void OnDestroy()
        {
            // Удаляем фоновые дуги
            for (int i = 0; i < ambientArcs.Count; i++)
            {
                // The arcs are also children of this object. Destroying them here covers the case
                // where only the component is removed.
                if (ambientArcs[i] != null)
                {
                    Destroy(ambientArcs[i].gameObject);
                }
            }
            ambientArcs.Clear();
        }
        
        // Оптимизация: кэшированная маска слоев стен (вычисляется один раз)
        private static int wallLayerMask = -1;
        private static bool wallLayerMaskInitialized = false;
    }

    /// <summary>
    /// Компонент визуального эффекта молнии
    /// </summary>
    public class ArcFieldLightningDestroy : MonoBehaviour
    {
        /// <summary>
        /// Fades both line colours linearly to zero alpha over lifetime, then destroys the object.
        /// For example, halfway through 0.15 s the alpha is halved.
        /// </summary>
        public float lifetime = 0.15f;
        private float timer = 0f;

        private LineRenderer lineRenderer;
        private Color startColorInitial;
        private Color endColorInitial;
        private void Start()
        {
            // The starting colours are read in Start, which runs after the creator has set them
            // and set lifetime right after AddComponent.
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
                float alpha = 1f - (timer / lifetime);
                lineRenderer.startColor = new Color(
                    startColorInitial.r,
                    startColorInitial.g,
                    startColorInitial.b,
                    startColorInitial.a * alpha
                );
                lineRenderer.endColor = new Color(
                    endColorInitial.r,
                    endColorInitial.g,
                    endColorInitial.b,
                    endColorInitial.a * alpha
                );
            }

            if (timer >= lifetime)
            {
                Destroy(gameObject);
            }
        }
    }
}
