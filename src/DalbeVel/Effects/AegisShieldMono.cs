using UnityEngine;
using System.Linq;
using System.Collections;
using CooldownUILib;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;

namespace DalbeVel.Effects
{
    /// <summary>
    /// Per-player shield that a Default-type block turns on for SHIELD_DURATION seconds, followed
    /// by a COOLDOWN wait. The owner decides when it fires, and other clients follow through
    /// RPC_ActivateShield.
    /// </summary>
    public class AegisShieldMono : MonoBehaviour
    {
        private const float SHIELD_DURATION = 2f;
        private const float COOLDOWN = 15f;

        private Player player;
        private Block block;
        private CharacterData data;
        private System.Action<BlockTrigger.BlockTriggerType> blockAction;

        // Визуальные параметры (используются в UpdateShieldVisual)
        private const int ORBIT_SEGMENTS = 48;
        private const float ORBIT_RADIUS_X = 1.27f; // Больше шире игрока (1.0 + 27%)
        private const float ORBIT_RADIUS_Y = 0.6f; // Более плоская (слегка наклонная)
        private const int CIRCLE_SEGMENTS = 48; // Количество сегментов для круга
        private const float CIRCLE_BASE_RADIUS = 1.45f; // Базовый радиус круга (игрок пузырь ~1.0)
        private const float CIRCLE_PULSE_AMPLITUDE = 0.1f; // Амплитуда пульсации радиуса (10%)
        private const float CIRCLE_PULSE_FREQ = 2f; // Частота пульсации в секунду

        private bool isShieldActive = false;
        private float shieldTimer = 0f;
        private float cooldownRemaining = 0f;
        private bool isReady = true;

        private GameObject shieldVisual;
        
        // 3 орбиты (3 вращающиеся эллипса) и 1 плоский круг
        private LineRenderer[] orbitRenderers = new LineRenderer[3];
        private LineRenderer circleRenderer; // Плоский круг с пульсацией
        // Наклоны для 3D эффекта (каждая орбита под разным углом)
        private float[] orbitAngles = { 0f, 120f, 240f }; // Начальные углы
        private float[] orbitTilts = { 0f, 60f, -60f }; // Наклоны в градусах
        // Разная скорость и направление вращения для каждой орбиты
        private float[] orbitSpeeds = { 80f, -110f, 65f };
        // Разная частота пульсации для каждой орбиты (разные фазы)
        private float[] orbitPulseFreqs = { 3f, 4.5f, 2.5f };
        // Разная амплитуда пульсации для каждой орбиты
        private float[] orbitPulseAmplitudes = { 0.12f, 0.08f, 0.15f };

        // Кулдаун UI (иконка "O")
        private CooldownUI cooldownUI;
        
        // Общая маска материала для всех линий (оптимизация производительности)
        private static Material sharedMaterial;

        /// <summary>
        /// Returns false for a null or dead player and for a player without this component, so
        /// callers need no null checks of their own.
        /// </summary>
        public static bool IsShieldActiveForPlayer(Player player)
        {
            if (player == null || player.data == null || player.data.dead) return false;
            AegisShieldMono shield = player.gameObject.GetComponent<AegisShieldMono>();
            return shield != null && shield.isShieldActive;
        }

        private void Start()
        {
            player = GetComponent<Player>();
            block = GetComponent<Block>();
            data = GetComponent<CharacterData>();

            // Инициализируем общую маску материала один раз
            if (sharedMaterial == null)
            {
                // The material is static, so every shield instance shares it. Whichever instance
                // starts first creates it.
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }

            // Подписка на блок
            blockAction = new System.Action<BlockTrigger.BlockTriggerType>(OnBlock);
            // The delegate is kept in blockAction so OnDestroy can remove this exact instance.
            // Removing a freshly built delegate would be a separate object and might not unhook.
            block.BlockAction = (System.Action<BlockTrigger.BlockTriggerType>)System.Delegate.Combine(block.BlockAction, blockAction);

            CreateShieldVisual();

            // Создаем UI кулдауна (иконка "O")
            if (data.view.IsMine)
            {
                // Only the owning client gets a cooldown UI. On every other client cooldownUI
                // stays null and UpdateUI returns early.
                cooldownUI = CooldownUI.Create(this.transform, 1f);
                cooldownUI.SetIcon("O", new Color(0.2f, 0.8f, 1f));
            }

            // Подписка на старт раунда
            GameModeManager.AddHook(GameModeHooks.HookPointStart, OnPointStart);

            // Подписка на возрождение
            if (data.healthHandler != null)
            {
                data.healthHandler.reviveAction += OnRevive;
            }
        }

        private void OnRevive()
        {
            // Сбрасываем состояние щита при воскрешении
            ResetState();
        }

        /// <summary>
        /// A point-start hook must be a coroutine. The reset happens before its first yield, so it
        /// takes effect at once.
        /// </summary>
        private IEnumerator OnPointStart(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        private void Update()
        {
            if (player == null || data == null) return;
            // While dead the visual and UI are hidden. Both timers are left untouched, so they
            // resume after a revive unless ResetState clears them first.
            if (data.dead)
            {
                cooldownUI?.Hide();
                if (shieldVisual != null && shieldVisual.activeSelf) shieldVisual.SetActive(false);
                return;
            }

            // Обновляем кулдаун
            if (!isReady && cooldownRemaining > 0f)
            {
                // The cooldown starts at activation and keeps counting during the shield itself.
                // With 2 s of shield and 15 s of cooldown, the next use comes 13 s after the
                // shield ends.
                cooldownRemaining -= Time.deltaTime;
                if (cooldownRemaining <= 0f)
                {
                    cooldownRemaining = 0f;
                    isReady = true;
                }
            }

            // Обновляем таймер щита
            if (isShieldActive)
            {
                // The shield runs on TimeHandler.deltaTime while the cooldown runs on
                // Time.deltaTime. If those clocks differ, the two timers advance at different
                // rates.
                shieldTimer += TimeHandler.deltaTime;
                // sinceBlock is held at zero every frame the shield lasts. On the frame the timer
                // reaches SHIELD_DURATION it is no longer reset and the shield turns off.
                if (shieldTimer < SHIELD_DURATION)
                {
                    // Keep shield alive while active
                    block.sinceBlock = 0f;
                    UpdateShieldVisual();
                }
                else
                {
                    // Таймер истек, выключаем щит
                    DeactivateShield();
                }
            }

            // Обновляем UI
            UpdateUI();
        }

        /// <summary>
        /// Only the owning client activates from a block. Other clients rely on the RPC, so a block
        /// on a remote copy does nothing here.
        /// </summary>
        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // Срабатывает только при обычном блоке
            if (triggerType != BlockTrigger.BlockTriggerType.Default) return;

            // Проверяем готовность
            if (!isReady || isShieldActive) return;
            // Skips the block while still cooling down, while the shield is already up, or when
            // the player is dead.
            if (data == null || data.dead) return;

            // Активируем щит локально и отправляем RPC для синхронизации
            if (data.view.IsMine)
            {
                ActivateShieldLocal();
                NetworkingManager.RPC(typeof(AegisShieldMono), nameof(RPC_ActivateShield), player.playerID);
            }
        }

        /// <summary>
        /// Receivers do not check isReady or isShieldActive; they apply the owner's decision as is.
        /// An unknown player ID, or a player without this component, is ignored.
        /// </summary>
        [UnboundRPC]
        public static void RPC_ActivateShield(int playerID)
        {
            Player player = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
            if (player == null) return;

            AegisShieldMono shield = player.GetComponent<AegisShieldMono>();
            if (shield != null)
            {
                shield.ActivateShieldLocal();
            }
        }

        /// <summary>
        /// Starts the shield and the cooldown together. Calling it again restarts both at full
        /// length.
        /// </summary>
        private void ActivateShieldLocal()
        {
            isShieldActive = true;
            shieldTimer = 0f;
            isReady = false;
            cooldownRemaining = COOLDOWN;

            if (shieldVisual != null) shieldVisual.SetActive(true);
        }

        /// <summary>
        /// Ends only the shield. The cooldown started at activation keeps running.
        /// </summary>
        private void DeactivateShield()
        {
            isShieldActive = false;
            shieldTimer = 0f;

            if (shieldVisual != null) shieldVisual.SetActive(false);
        }

        /// <summary>
        /// Returns 0 when the shield is inactive, and never goes below 0. For example, a timer of
        /// 1.5 gives 0.5.
        /// </summary>
        public float GetShieldTimeRemaining()
        {
            return isShieldActive ? Mathf.Max(0f, SHIELD_DURATION - shieldTimer) : 0f;
        }

        /// <summary>
        /// Makes the shield ready at once, with no cooldown left. This runs on point start and on
        /// revive.
        /// </summary>
        private void ResetState()
        {
            isShieldActive = false;
            shieldTimer = 0f;
            cooldownRemaining = 0f;
            isReady = true;
            if (shieldVisual != null) shieldVisual.SetActive(false);
            cooldownUI?.Hide();
        }

        /// <summary>
        /// The visual is a child of the player so it follows them. It uses local-space points and
        /// starts inactive until a shield is activated.
        /// </summary>
        private void CreateShieldVisual()
        {
            // Создаем контейнер для визуального эффекта
            shieldVisual = new GameObject("AegisShield");
            shieldVisual.transform.SetParent(transform);
            shieldVisual.transform.localPosition = Vector3.zero;
            
            // Создаем плоский пульсирующий круг (маска - в тылу игрока)
            GameObject circleObj = new GameObject("OuterCircle");
            circleObj.transform.SetParent(shieldVisual.transform);
            circleObj.transform.localPosition = Vector3.zero;
            
            // Получаем информацию о Sorting Layer и Order из SpriteRenderer игрока
            SpriteRenderer playerSprite = GetComponentInChildren<SpriteRenderer>();
            int sortingLayerID = 0;
            int sortingOrder = 0;
            
            if (playerSprite != null)
            {
                sortingLayerID = playerSprite.sortingLayerID;
                // Отображаем в тылу игрока (sortingOrder меньше)
                sortingOrder = playerSprite.sortingOrder - 5;
            }
            
            // Создаем LineRenderer для плоского круга
            circleRenderer = circleObj.AddComponent<LineRenderer>();
            circleRenderer.useWorldSpace = false;
            circleRenderer.loop = true; // Замкнутый круг
            circleRenderer.startWidth = 0.1f;
            circleRenderer.endWidth = 0.1f;
            // positionCount must equal the segment counts looped in UpdateShieldVisual, or
            // SetPosition indexes past the end.
            circleRenderer.positionCount = CIRCLE_SEGMENTS; // 48 сегментов
            circleRenderer.material = sharedMaterial; // Используем общую маску
            circleRenderer.sortingLayerID = sortingLayerID;
            circleRenderer.sortingOrder = sortingOrder;
            
            // Создаем 3 орбиты (вращающиеся эллипсы)
            for (int i = 0; i < 3; i++)
            {
                GameObject orbitObj = new GameObject($"Orbit_{i}");
                orbitObj.transform.SetParent(shieldVisual.transform);
                orbitObj.transform.localPosition = Vector3.zero;
                
                LineRenderer orbitLine = orbitObj.AddComponent<LineRenderer>();
                orbitLine.useWorldSpace = false;
                orbitLine.loop = true; // Замкнутая линия
                orbitLine.startWidth = 0.08f;
                orbitLine.endWidth = 0.08f;
                orbitLine.positionCount = ORBIT_SEGMENTS;
                orbitLine.material = sharedMaterial; // Используем общую маску
                orbitLine.sortingLayerID = sortingLayerID;
                orbitLine.sortingOrder = sortingOrder;
                
                orbitRenderers[i] = orbitLine;
            }
            
            shieldVisual.SetActive(false);
        }

        private void UpdateShieldVisual()
        {
            if (shieldVisual == null) return;

            float timeRemaining = GetShieldTimeRemaining();
            // Progress is the fraction of the shield left. For example, 0.3 s remaining out of 2 s
            // gives 0.15, which is the red band.
            float progress = timeRemaining / SHIELD_DURATION;
            
            // Меняем цвета и скорость пульсации в зависимости от времени
            Color circleColor, orbitColor;
            float pulseFreqMultiplier;
            
            // With a 2 s shield the bands are: more than 0.4 s left, then 0.4 to 0.2 s, then the
            // last 0.2 s.
            if (progress > 0.2f)
            {
                // Желтый для первых 80% времени
                pulseFreqMultiplier = 3f;
                circleColor = new Color(1f, 1f, 0.3f, 0.85f);
                orbitColor = new Color(1f, 1f, 1f, 0.95f); // Белый для орбит
            }
            else if (progress > 0.1f)
            {
                // Красный, пока осталось от 20% до 10% времени
                pulseFreqMultiplier = 7f;
                circleColor = new Color(1f, 0.15f, 0.15f, 0.95f); // Более яркий красный
                orbitColor = new Color(1f, 0.55f, 0.15f, 0.9f); // Красно-оранжевый для орбит
            }
            else
            {
                // Последние 10% времени - самый яркий
                pulseFreqMultiplier = 14f;
                circleColor = new Color(1f, 0.05f, 0.05f, 1f); // Очень яркий
                orbitColor = new Color(1f, 0.35f, 0.1f, 0.9f); // Яркий оранжевый для орбит
            }
            
            // Пульсация для радиуса круга
            float pulsePhase = Mathf.Sin(Time.time * pulseFreqMultiplier * Mathf.PI * 2f) * 0.5f + 0.5f;
            // pulsePhase runs 0..1 at pulseFreqMultiplier cycles per second because of the 2π
            // factor. The radius sine has no 2π, so CIRCLE_PULSE_FREQ is in rad/s, about a 3.14 s
            // period. The radius swings 1.305 to 1.595.
            float pulseRadius = CIRCLE_BASE_RADIUS * (1f + Mathf.Sin(Time.time * CIRCLE_PULSE_FREQ) * CIRCLE_PULSE_AMPLITUDE);
            
            // Пульсация цвета между двумя оттенками
            Color flickerColor = Color.Lerp(circleColor, orbitColor, pulsePhase);
            
            // Обновляем плоский круг
            if (circleRenderer != null)
            {
                for (int segment = 0; segment < CIRCLE_SEGMENTS; segment++)
                {
                    // The step is 2π/48, which is 7.5° per point. loop closes the last point back
                    // to the first.
                    float angle = (float)segment / CIRCLE_SEGMENTS * Mathf.PI * 2f;
                    Vector3 pos = new Vector3(
                        Mathf.Cos(angle) * pulseRadius,
                        Mathf.Sin(angle) * pulseRadius,
                        0f
                    );
                    
                    circleRenderer.SetPosition(segment, pos);
                }
                
                // Устанавливаем цвет кругу (менее ярким, т.к. в тылу)
                Color circleFinalColor = flickerColor;
                // The back circle gets half the flicker alpha. For example, 0.85 becomes 0.425.
                circleFinalColor.a *= 0.5f;
                circleRenderer.startColor = circleFinalColor;
                circleRenderer.endColor = circleFinalColor;
            }
            
            // Обновляем 3 орбиты
            for (int orbitIdx = 0; orbitIdx < 3; orbitIdx++)
            {
                if (orbitRenderers[orbitIdx] == null) continue;
                
                // Вращение каждой орбиты (разные скорости и направления - по часовой и против часовой)
                orbitAngles[orbitIdx] += orbitSpeeds[orbitIdx] * Time.deltaTime;
                // Нормализуем угол для корректного направления вращения
                if (orbitAngles[orbitIdx] > 360f) orbitAngles[orbitIdx] -= 360f;
                // The wrap keeps angles within (-360, 360) so the float does not grow without
                // bound for either spin direction.
                if (orbitAngles[orbitIdx] < -360f) orbitAngles[orbitIdx] += 360f;
                
                // Пульсация радиуса для каждой орбиты (разные фазы и амплитуды)
                float radiusMultiplier = 1f + Mathf.Sin(Time.time * orbitPulseFreqs[orbitIdx]) * orbitPulseAmplitudes[orbitIdx];
                
                // Наклоняющийся эллипс (больше шире, слегка наклонная)
                float radiusX = ORBIT_RADIUS_X * radiusMultiplier;
                float radiusY = ORBIT_RADIUS_Y * radiusMultiplier;
                
                float baseAngle = orbitAngles[orbitIdx] * Mathf.Deg2Rad;
                // Наклон орбиты для 3D эффекта (каждая орбита под разным углом)
                float tilt = orbitTilts[orbitIdx] * Mathf.Deg2Rad;
                
                // Рисуем эллипс с наклоном
                for (int segment = 0; segment < ORBIT_SEGMENTS; segment++)
                {
                    float segmentAngle = (float)segment / ORBIT_SEGMENTS * Mathf.PI * 2f;
                    
                    // Локальные координаты эллипса
                    float localX = Mathf.Cos(segmentAngle) * radiusX;
                    float localY = Mathf.Sin(segmentAngle) * radiusY;
                    
                    // Применяем наклон сначала (чтобы эллипс был наклонен до вращения)
                    // Наклон сжимает эллипс по оси Y для 3D эффекта
                    float tiltedX = localX;
                    // Tilt squashes Y by cos(tilt). Orbit 0 keeps 0.6, while ±60° both give cos =
                    // 0.5, so orbits 1 and 2 share radiusY 0.3 and differ only in spin.
                    float tiltedY = localY * Mathf.Cos(tilt);
                    
                    // Применяем вращение к наклоненному эллипсу
                    float rotX = tiltedX * Mathf.Cos(baseAngle) - tiltedY * Mathf.Sin(baseAngle);
                    float rotY = tiltedX * Mathf.Sin(baseAngle) + tiltedY * Mathf.Cos(baseAngle);
                    
                    Vector3 pos = new Vector3(rotX, rotY, 0f);
                    
                    orbitRenderers[orbitIdx].SetPosition(segment, pos);
                }
                
                // Используем тот же цвет пульсации, что и у круга, с полной яркостью
                Color orbitFinalColor = flickerColor;
                
                // Orbits use the same flicker colour as the circle but at full alpha. orbitColor
                // only serves as the lerp target.
                orbitRenderers[orbitIdx].startColor = orbitFinalColor;
                orbitRenderers[orbitIdx].endColor = orbitFinalColor;
            }
        }

        private void UpdateUI()
        {
            if (cooldownUI == null) return;

            if (isShieldActive)
            {
                // Показываем время щита (2 сек)
                cooldownUI.ShowActive(GetShieldTimeRemaining());
            }
            else if (!isReady && cooldownRemaining > 0f)
            {
                // Показываем кулдаун (15 сек)
                cooldownUI.ShowCooldown(cooldownRemaining, COOLDOWN);
            }
            else
            {
                cooldownUI.Hide();
            }
        }

        /// <summary>
        /// Each removal must mirror a subscription made in Start, using the same delegate and hook
        /// method, so nothing calls into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            // Отписка от события
            if (block != null && blockAction != null)
            {
                block.BlockAction = (System.Action<BlockTrigger.BlockTriggerType>)System.Delegate.Remove(block.BlockAction, blockAction);
            }
            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }

            GameModeManager.RemoveHook(GameModeHooks.HookPointStart, OnPointStart);

            if (shieldVisual != null) Destroy(shieldVisual);
            if (cooldownUI != null) Destroy(cooldownUI.gameObject);
        }
    }
}
