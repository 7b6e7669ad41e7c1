/*
 * Gives a player a short damage-reflect window after a default block. On the owning client,
 * OnBlock is added to Block.BlockAction; it sends an RPC that sets effectEndTime for that player
 * on every client and starts a local cooldown. While the window is open, the static
 * TryReflectDamage takes the victim, the incoming damage and the attacker. It deals a share of the
 * damage's magnitude to the attacker and broadcasts a spike effect, which ThornReflectEffectRunner
 * plays. Update runs the cooldown, the rotating ring visual and the owner's UI; revive and point
 * start reset everything, and OnDestroy undoes what Start subscribed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Extensions;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using ModdingUtils.Extensions;
using System.Linq;

namespace DalbeVel.Effects
{
    /// <summary>
    /// Effect mono for Thorn Shield card.
    /// Reflects 10% damage back to attacker for 3 seconds after blocking.
    /// 
    /// NETWORKING:
    /// - Block action and damage reflect only execute for owner
    /// </summary>
    public class ThornShieldMono : MonoBehaviour
    {
        /// <summary>
        /// EFFECT_DURATION is what the activation RPC sends and is the full length of the UI bar
        /// while the window is open; BASE_COOLDOWN is only counted down on the owner's client.
        /// </summary>
        private const float EFFECT_DURATION = 3f;
        private const float BASE_COOLDOWN = 13f;
        /// <summary>
        /// This is the share per stack; ReflectPercent multiplies it by stackCount, so two stacks
        /// reflect 20%.
        /// </summary>
        private const float REFLECT_PERCENT = 0.1f; // 10% damage reflect

        // === SHARED STATE ===
        public int stackCount = 1;

        // === COMPONENTS ===
        private Player player;
        private Block block;
        private CharacterData data;

        // === ACTION DELEGATE FIELD ===
        private System.Action<BlockTrigger.BlockTriggerType> blockAction;

        // === COOLDOWN STATE ===
        private float cooldownRemaining = 0f;
        /// <summary>
        /// An absolute Time.time stamp, set on every client by ActivateEffect; at zero
        /// IsEffectActive is false, because Time.time is never below zero.
        /// </summary>
        private float effectEndTime = 0f;
        /// <summary>
        /// isReady and cooldownRemaining only change through OnBlock, which returns early unless
        /// this client owns the player, so on other clients they keep their reset values.
        /// </summary>
        private bool isReady = true;

        // === COOLDOWN UI ===
        private CooldownUILib.CooldownUI cooldownUI;

        // === VISUALS ===
        private GameObject shieldVisual;
        private LineRenderer shieldLine;

        // === REFLECT EFFECT ===
        private static bool isReflecting = false; // Global flag to prevent recursion

        // === EFFECT STATE ===
        public bool IsEffectActive => Time.time < effectEndTime;

        private void Start()
        {
            player = GetComponent<Player>();
            block = GetComponent<Block>();
            data = GetComponent<CharacterData>();

            // The delegate is kept in a field so that OnDestroy can pass this same instance to
            // Delegate.Remove.
            blockAction = new System.Action<BlockTrigger.BlockTriggerType>(OnBlock);
            block.BlockAction = (System.Action<BlockTrigger.BlockTriggerType>)System.Delegate.Combine(
                block.BlockAction, blockAction);

            // Only the owning client gets a cooldown widget; UpdateUI and HideAllUI tolerate it
            // being null everywhere else.
            if (data.view.IsMine)
            {
                cooldownUI = CooldownUILib.CooldownUI.Create(transform, 1f);
                cooldownUI.SetIcon("*", new Color(0.4f, 0.8f, 0.4f));
            }

            CreateShieldVisual();

            // Paired with RemoveHook in OnDestroy, so the reset stops once the component is gone.
            GameModeManager.AddHook("PointStart", OnPointStart);

            // Подписка на revive
            if (data.healthHandler != null)
            {
                data.healthHandler.reviveAction += OnRevive;
            }
        }

        /// <summary>
        /// On revive, both the cooldown and any running reflect window are cleared.
        /// </summary>
        private void OnRevive()
        {
            ResetState();
        }

        /// <summary>
        /// The hook needs a coroutine signature; the reset happens at once and nothing is yielded.
        /// </summary>
        private IEnumerator OnPointStart(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        private void Update()
        {
            // Скрыть UI если игрок уничтожен
            if (player == null || data == null)
            {
                HideAllUI();
                HideShieldVisual();
                return;
            }

            // Скрыть UI если игрок мёртв
            if (data.dead)
            {
                HideAllUI();
                HideShieldVisual();
                return;
            }

            // Таймер перезарядки
            if (!isReady)
            {
                // The countdown is clamped to zero when it finishes, so UpdateUI's check
                // cooldownRemaining > 0 goes false on the same frame that isReady turns true.
                cooldownRemaining -= Time.deltaTime;
                if (cooldownRemaining <= 0f)
                {
                    cooldownRemaining = 0f;
                    isReady = true;
                }
            }

            // === 2D SHIELD VISUAL ===
            UpdateShieldVisual();

            // === UI ТОЛЬКО ДЛЯ ВЛАДЕЛЬЦА ===
            if (data.view.IsMine)
            {
                UpdateUI();
            }
        }

        /// <summary>
        /// The visuals are hidden but state is kept; the next Update shows them again if the window
        /// is still open.
        /// </summary>
        private void OnDisable()
        {
            HideAllUI();
            HideShieldVisual();
        }

        private void HideAllUI()
        {
            cooldownUI?.Hide();
        }

        /// <summary>
        /// Shared by OnRevive and OnPointStart, so a new life or a new point always starts with the
        /// ability ready and no window open.
        /// </summary>
        private void ResetState()
        {
            cooldownRemaining = 0f;
            effectEndTime = 0f;
            isReady = true;
            HideAllUI();
            HideShieldVisual();
        }

        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            // Null check before using
            if (data == null || data.dead) return;

            // The ready check and the ownership check both come before the RPC, so each accepted
            // block sends exactly one activation from exactly one client.
            if (!isReady) return;
            if (!data.view.IsMine) return;

            // A non-default trigger returns here before isReady is touched, so it neither opens a
            // window nor spends the cooldown.
            if (triggerType != BlockTrigger.BlockTriggerType.Default)
                return;

            // Синхронизируем активацию эффекта между всеми игроками
            NetworkingManager.RPC(typeof(ThornShieldMono), nameof(RPC_ActivateThornShield),
                player.playerID, EFFECT_DURATION);

            // The cooldown starts right after the RPC is sent; the reflect window itself opens
            // wherever RPC_ActivateThornShield runs.
            isReady = false;
            cooldownRemaining = BASE_COOLDOWN;
        }

        // === RPC ===

        /// <summary>
        /// Активировать эффект отражения у игрока на всех клиентах
        /// </summary>
        [UnboundRPC]
        public static void RPC_ActivateThornShield(int playerID, float duration)
        {
            // The player is looked up by ID; an unknown ID, a player without this component, or a
            // dead player makes the call do nothing.
            var targetPlayer = PlayerManager.instance.players.FirstOrDefault(x => x.playerID == playerID);
            if (targetPlayer != null)
            {
                var mono = targetPlayer.GetComponent<ThornShieldMono>();
                if (mono != null && targetPlayer.data != null && !targetPlayer.data.dead)
                {
                    mono.ActivateEffect(duration);
                }
            }
        }

        private void ActivateEffect(float duration)
        {
            // A second activation replaces the end time rather than adding to it, so windows never
            // stack past one duration from the latest call.
            effectEndTime = Time.time + duration;
        }

        // === REFLECT DAMAGE CONFIG ===
        /// <summary>
        /// Процент отражённого урона (10% × stackCount)
        /// </summary>
        public float ReflectPercent => REFLECT_PERCENT * stackCount;

        public void AddStack() => stackCount++;
        /// <summary>
        /// The count never goes below zero; at zero ReflectPercent is 0, and TryReflectDamage
        /// returns before dealing any damage.
        /// </summary>
        public void RemoveStack() => stackCount = Mathf.Max(0, stackCount - 1);

        /// <summary>
        /// Статический метод для отражения урона.
        /// Вызывается, когда защищающийся игрок получает урон.
        /// </summary>
        public static void TryReflectDamage(Player victim, Vector2 damage, Player attacker)
        {
            // While the reflected damage is being applied, the static flag is set, so any call
            // that reaches this method during that time returns here and damage cannot bounce back
            // and forth.
            if (isReflecting) return; // Предотвращаем рекурсию

            if (victim == null || attacker == null) return;
            // Damage a player deals to themselves is never reflected.
            if (victim == attacker) return; // Не отражаем само-урон

            // Если защищающийся получает урон — работаем только у владельца этого щита,
            // чтобы избежать дублей RPC при символическом урона у других клиентов.
            if (!victim.data.view.IsMine) return;

            // Находим ThornShieldMono у ЗАЩИЩАЮЩЕГОСЯ игрока (victim)
            var thornShield = victim.GetComponent<ThornShieldMono>();
            // The shield is read from the victim, not the attacker; a victim without this
            // component is ignored.
            if (thornShield == null) return;

            // Эффект должен быть активен (после блока)
            if (!thornShield.IsEffectActive) return;

            // Рассчитываем отражённый урон (10% × stackCount)
            float incomingDamage = damage.magnitude;
            // Only the magnitude is used. For example, damage (30, 40) has magnitude 50; with 2
            // stacks the share is 0.2, so 10 is reflected.
            float reflectDamage = incomingDamage * thornShield.ReflectPercent;

            // Zero damage or zero stacks ends the call here, with no damage call and no RPC.
            if (reflectDamage <= 0f) return;

            var attackerHealthHandler = attacker.GetComponent<HealthHandler>();
            if (attackerHealthHandler == null) return;

            // The finally block clears the flag even if CallTakeDamage throws, so one failure
            // cannot switch off reflection for the rest of the session.
            isReflecting = true;
            try
            {
                // Создаём damage vector, направленный вниз
                Vector2 reflectVector = Vector2.down * reflectDamage;

                // Наносим урон атакующему от имени оригинального владельца оружия
                attackerHealthHandler.CallTakeDamage(
                    reflectVector,
                    attacker.transform.position,
                    victim.data.weaponHandler.gun.gameObject, // Источник урона — оружие защищающегося
                    victim,
                    true
                );

                // Синхронизируем визуальный эффект — показываем у ВСЕХ игроков
                NetworkingManager.RPC(typeof(ThornShieldMono), nameof(RPC_ShowReflectEffect),
                    attacker.playerID, attacker.transform.position.x, attacker.transform.position.y);
            }
            finally
            {
                isReflecting = false;
            }
        }

        // === RPC: ПОКАЗ ЭФФЕКТА ОТРАЖЕНИЯ ===
        [UnboundRPC]
        public static void RPC_ShowReflectEffect(int attackerID, float posX, float posY)
        {
            // This runs on every client. The position comes from the sender so the effect starts
            // where it saw the attacker; after that the runner follows the player's current
            // position.
            Player attacker = PlayerManager.instance.players.FirstOrDefault(x => x.playerID == attackerID);
            if (attacker != null)
            {
                SpawnReflectEffect(new Vector3(posX, posY, 0f), attacker);
            }
        }

        /// <summary>
        /// Создаёт визуальный эффект отражения урона в точке атакующего с отслеживанием игрока.
        /// </summary>
        private static void SpawnReflectEffect(Vector3 position, Player target)
        {
            // Создаём объект для эффекта, привязанный к игроку
            GameObject effectObj = new GameObject("ThornReflectEffect");
            // This is only the starting point; the runner moves the object onto the target each
            // frame while the target is alive.
            effectObj.transform.position = position;

            // Добавляем компонент для отслеживания игрока и анимации
            var tracker = effectObj.AddComponent<ThornReflectEffectRunner>();
            tracker.Initialize(target);
        }

        // === 2D SHIELD VISUAL ===

        /// <summary>
        /// Создаёт вращающийся щит из линий
        /// </summary>
        private void CreateShieldVisual()
        {
            // The ring is a child of the player, so it moves with the player without any per-frame
            // positioning.
            shieldVisual = new GameObject("ThornShieldVisual");
            shieldVisual.transform.SetParent(transform);
            shieldVisual.transform.localPosition = Vector3.zero;

            // Создаём LineRenderer для щита
            shieldLine = shieldVisual.AddComponent<LineRenderer>();
            // Local-space points make the ring turn and scale with shieldVisual's transform, which
            // UpdateShieldVisual rotates and scales each frame.
            shieldLine.useWorldSpace = false;
            shieldLine.loop = true;
            shieldLine.sortingLayerName = "MostFront";
            shieldLine.sortingOrder = 50;
            shieldLine.material = new Material(Shader.Find("Sprites/Default"));
            shieldLine.startWidth = 0.1f;
            shieldLine.endWidth = 0.1f;

            // Создаём щит из треугольников (10 треугольников)
            int segments = 10;
            // Each of the 10 segments spans 36°. Its first and third points lie on radius 1.1 at
            // the segment's edges, and its middle point is a tip at 1.35 halfway across, so
            // segment 0 peaks at 18°. The looping line joins the tips into a serrated ring.
            float radius = 1.1f;
            float thickness = 0.25f;
            int pointsPerTriangle = 3;

            int totalPoints = segments * pointsPerTriangle;
            shieldLine.positionCount = totalPoints;

            for (int i = 0; i < segments; i++)
            {
                // Внешние точки на окружности
                float angle1 = (i / (float)segments) * Mathf.PI * 2f;
                float angle2 = ((i + 0.5f) / segments) * Mathf.PI * 2f;
                float angle3 = ((i + 1f) / segments) * Mathf.PI * 2f;

                int baseIndex = i * pointsPerTriangle;
                shieldLine.SetPosition(baseIndex, new Vector3(Mathf.Cos(angle1) * radius, Mathf.Sin(angle1) * radius, 0f));
                shieldLine.SetPosition(baseIndex + 1, new Vector3(Mathf.Cos(angle2) * (radius + thickness), Mathf.Sin(angle2) * (radius + thickness), 0f));
                shieldLine.SetPosition(baseIndex + 2, new Vector3(Mathf.Cos(angle3) * radius, Mathf.Sin(angle3) * radius, 0f));
            }

            // The ring starts hidden and only appears once IsEffectActive is true.
            shieldVisual.SetActive(false);
        }

        /// <summary>
        /// Обновляет позицию и видимость вращающегося щита
        /// </summary>
        private void UpdateShieldVisual()
        {
            if (shieldVisual == null) return;

            // The ring follows the reflect window alone; cooldown state plays no part in whether
            // it is visible.
            bool showShield = IsEffectActive && !data.dead;

            if (showShield)
            {
                shieldVisual.SetActive(true);

                // Цвет команды игрока
                Color shieldColor = player.GetTeamColors().color;

                // Пульсация для "живого" эффекта
                float pulse = 0.8f + 0.2f * Mathf.Sin(Time.time * 5f);

                // === ЭФФЕКТ ЗАТУХАНИЯ ===
                // Последние 0.5 секунды плавно затухает
                float timeRemaining = effectEndTime - Time.time;
                float fadeDuration = 0.5f;
                // The alpha fades over the last half second: with 0.25 s left, fadeProgress is
                // 0.5. Since pulse stays in 0.6 to 1.0, alpha then ranges from 0.18 to 0.3.
                float fadeProgress = Mathf.Clamp01(timeRemaining / fadeDuration);
                Color finalColor = new Color(shieldColor.r, shieldColor.g, shieldColor.b, 0.6f * pulse * fadeProgress);

                shieldLine.startColor = finalColor;
                shieldLine.endColor = finalColor;

                // Вращающийся эффект - медленное вращение вокруг оси Z
                shieldVisual.transform.Rotate(Vector3.forward, Time.deltaTime * 30f);

                // Масштабируем щит в зависимости от размера игрока
                float playerScale = transform.localScale.x;
                // The ring follows the player's x scale and also breathes with the pulse between
                // 60% and 100% of that size.
                shieldVisual.transform.localScale = Vector3.one * playerScale * pulse;
            }
            else
            {
                shieldVisual.SetActive(false);
            }
        }

        /// <summary>
        /// Скрывает щит
        /// </summary>
        private void HideShieldVisual()
        {
            if (shieldVisual != null)
            {
                shieldVisual.SetActive(false);
            }
        }

        // === COOLDOWN UI ===

        private void UpdateUI()
        {
            if (cooldownUI == null) return;

            // The 13 s cooldown starts together with the 3 s window, so both run at once; the
            // window takes precedence, and the cooldown bar only shows once the window has ended.
            if (IsEffectActive)
            {
                // Показываем длительность эффекта (под щитом - отражение урона)
                float effectRemaining = effectEndTime - Time.time;
                cooldownUI.SetIcon("⬡", new Color(0.2f, 1f, 0.2f));
                cooldownUI.ShowCooldown(effectRemaining, EFFECT_DURATION);
            }
            else if (!isReady && cooldownRemaining > 0f)
            {
                // Показываем перезарядку
                cooldownUI.SetIcon("⬡", new Color(0.5f, 0.5f, 0.5f));
                cooldownUI.ShowCooldown(cooldownRemaining, BASE_COOLDOWN);
            }
            else
            {
                cooldownUI.Hide();
            }
        }

        private void OnDestroy()
        {
            // The stored blockAction is removed, which leaves other handlers on BlockAction in
            // place.
            if (block != null && blockAction != null)
            {
                block.BlockAction = (System.Action<BlockTrigger.BlockTriggerType>)System.Delegate.Remove(
                    block.BlockAction, blockAction);
            }

            // Отписка от revive
            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }

            GameModeManager.RemoveHook("PointStart", OnPointStart);

            // The UI and ring objects are destroyed explicitly; the UI in particular has no link
            // to this component's lifetime.
            if (cooldownUI != null) Destroy(cooldownUI.gameObject);

            if (shieldVisual != null)
            {
                Destroy(shieldVisual);
            }
        }
    }

    /// <summary>
    /// Компонент для отслеживания игрока и анимации эффекта отражения урона.
    /// </summary>
    public class ThornReflectEffectRunner : MonoBehaviour
    {
        private Player target;
        /// <summary>
        /// The whole effect lasts half a second, after which Update destroys the object.
        /// </summary>
        private float lifetime = 0.5f;
        private float timer = 0f;

        private List<SpriteRenderer> spikes = new List<SpriteRenderer>();
        /// <summary>
        /// The cache is static, so the spike texture is built once and shared by every runner.
        /// </summary>
        private static Sprite cachedSpikeSprite;

        public void Initialize(Player targetPlayer)
        {
            target = targetPlayer;

            // Создаём шипы вокруг (6 шипов)
            int spikeCount = 6;
            float radius = 1.2f;

            for (int i = 0; i < spikeCount; i++)
            {
                // Six spikes sit 60° apart on radius 1.2. Rotating by angle − 90° turns each
                // sprite's local up axis, its point, to face outward from the centre.
                float angle = (float)i / spikeCount * Mathf.PI * 2f;
                GameObject spike = new GameObject("Spike");
                spike.transform.SetParent(transform);

                // Позиция относительно центра
                float x = Mathf.Cos(angle) * radius;
                float y = Mathf.Sin(angle) * radius;
                spike.transform.localPosition = new Vector3(x, y, 0f);
                spike.transform.rotation = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg - 90f);

                SpriteRenderer sr = spike.AddComponent<SpriteRenderer>();
                sr.sprite = GetSpikeSprite();
                sr.color = new Color(1f, 0.3f, 0.3f, 0.9f); // ЯРКО-КРАСНЫЙ
                sr.sortingLayerName = "MostFront";
                sr.sortingOrder = 100;

                spikes.Add(sr);
            }
        }

        private Sprite GetSpikeSprite()
        {
            if (cachedSpikeSprite != null) return cachedSpikeSprite;

            // Создаём спрайт шипа (треугольник)
            Texture2D tex = new Texture2D(16, 32);
            // 512 = 16 × 32 pixels, stored row by row, so pixel (x, y) is at index y * 16 + x.
            Color[] pixels = new Color[512];

            // Треугольник
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    float ty = y / 32f;
                    // The half-width shrinks from 8 at row 0 to 0.25 at row 31, which draws a
                    // triangle with a wide base and a point at the top. At y = 16 the half-width
                    // is 4, so columns 4 to 12 are white.
                    float halfWidth = (1f - ty) * 8f;
                    float centerX = 8f;

                    if (Mathf.Abs(x - centerX) <= halfWidth)
                    {
                        pixels[y * 16 + x] = Color.white;
                    }
                    else
                    {
                        pixels[y * 16 + x] = Color.clear;
                    }
                }
            }

            tex.SetPixels(pixels);
            tex.Apply();

            // The pivot at the bottom centre places each spike's base on its anchor point; at 32
            // pixels per unit the sprite is 0.5 by 1 unit.
            cachedSpikeSprite = Sprite.Create(tex, new Rect(0, 0, 16, 32), new Vector2(0.5f, 0f), 32f);
            return cachedSpikeSprite;
        }

        private void Update()
        {
            timer += Time.deltaTime;

            // The object destroys itself once the lifetime is reached, and returns before touching
            // spikes on that frame.
            if (timer >= lifetime)
            {
                Destroy(gameObject);
                return;
            }

            // Следуем за игроком
            if (target != null && !target.data.dead)
            {
                // The effect follows the target only while the target is alive; after a death it
                // stays where it was last placed.
                transform.position = target.transform.position;
            }

            // Анимация шипов - сжатие внутрь
            float progress = timer / lifetime;
            // Each frame the spikes move a fraction 8 × deltaTime of their remaining distance
            // toward the centre, about 13% at 60 fps, while their alpha and scale follow progress
            // linearly.
            foreach (var spike in spikes)
            {
                if (spike == null) continue;

                // Движение внутрь
                spike.transform.localPosition = Vector3.Lerp(
                    spike.transform.localPosition,
                    Vector3.zero,
                    Time.deltaTime * 8f);

                // Затухание прозрачности
                Color c = spike.color;
                // The alpha runs from 0.9 down to 0 over the lifetime, so the spikes have almost
                // vanished when the object is destroyed.
                c.a = Mathf.Lerp(0.9f, 0f, progress);
                spike.color = c;

                // Уменьшение размера
                spike.transform.localScale = Vector3.one * Mathf.Lerp(1f, 0.3f, progress);
            }
        }
    }
}
