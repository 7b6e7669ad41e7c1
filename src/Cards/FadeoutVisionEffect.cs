/*
 * Blinds a player by darkening the view around them for a set time, leaving only a small clear
 * circle. Its Awake attaches a FadeoutStatusEffect on the same player, so ApplyEffect drives the
 * eye icon as well. On every client ApplyEffect starts or extends the timer and forwards it to the
 * icon. Only the client that owns the player's PhotonView builds the vignette sprite, animates its
 * opacity in Update and keeps it on the player each frame. Revival, point and game hooks, and
 * disabling reset it through ClearEffect, which also clears the icon.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;

namespace DalbeVel.Cards
{
    public class FadeoutVisionEffect : MonoBehaviour
    {
        // ===== TUNABLE PARAMETERS =====
        // Радиус четкой области в мировых единицах
        private const float CLEAR_RADIUS = 5f;           // Четкая область вокруг (в мировых единицах)
        // Длина плавного градиента в мировых единицах
        private const float FADE_WIDTH = 3f;            // Градиент (в мировых единицах)
        // Размер спрайта в мировых единицах (для конвертации в пиксели текстуры)
        private const float SPRITE_SIZE = 500f;      // Размер спрайта в мировых единицах
        /// <summary>
        /// Seconds for intensity to go from 0 to 1 and from 1 to 0. Update turns them into rates.
        /// </summary>
        private const float FADE_IN_TIME = 0.3f;        // Быстрое появление
        private const float FADE_OUT_TIME = 0.5f;       // Плавное исчезновение
        // Максимальная непрозрачность тьмы (0-1)
        private const float MAX_OPACITY = 1f;            // Максимальная непрозрачность тьмы (0-1)
        // ===========================
        
        private Player player;
        private CharacterData data;
        private GameObject vignetteObject;
        private SpriteRenderer vignetteRenderer;
        private Texture2D vignetteTexture;
        private FadeoutStatusEffect statusEffect;
        
        /// <summary>
        /// effectTimer counts down the seconds of blindness. currentIntensity eases toward
        /// targetIntensity and becomes the vignette's alpha.
        /// </summary>
        private float effectTimer = 0f;
        private float currentIntensity = 0f;
        private float targetIntensity = 0f;
        private bool effectActive = false;
        /// <summary>
        /// Set once the vignette is built or found not to be needed. On the owner, Update does
        /// nothing until this is true.
        /// </summary>
        private bool isInitialized = false;
        
        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            
            GameModeManager.AddHook("PointStart", OnPointStart);
            GameModeManager.AddHook("PointEnd", OnPointEnd);
            GameModeManager.AddHook("GameStart", OnGameStart);
            
            if (data != null && data.healthHandler != null)
            {
                // Unsubscribed in OnDestroy. Reviving clears any blindness left from before.
                data.healthHandler.reviveAction += OnRevive;
            }

            // Every player with this effect also gets the eye icon, which all clients can see.
            statusEffect = gameObject.GetOrAddComponent<FadeoutStatusEffect>();
        }
        
        private void OnRevive()
        {
            ClearEffect();
        }
        
        private void Start()
        {
            // Only the local player's own client gets a vignette, so only the blinded player sees
            // the darkness. Other clients just mark setup as done.
            if (player != null && player.data != null && player.data.view != null && player.data.view.IsMine)
            {
                CreateVignetteVisual();
            }
            else
            {
                isInitialized = true;
            }
        }
        
        private void CreateVignetteVisual()
        {
            if (vignetteObject != null) return;
            if (player == null) return;
            
            if (player.data == null || player.data.view == null || !player.data.view.IsMine)
            {
                isInitialized = true;
                return;
            }
            
            vignetteObject = new GameObject($"FadeoutVignette_Player{player.playerID}");
            vignetteRenderer = vignetteObject.AddComponent<SpriteRenderer>();
            
            int textureSize = 256;
            vignetteTexture = CreateVignetteTexture(textureSize);
            
            // Размер спрайта в мировых единицах (Unity units)
            // Спрайт имеет размер textureSize пикселей, но отображается как spriteSize мировых единиц
            // Для pixels_per_unit: pixels_per_unit = textureSize / spriteSize
            float pixels_per_unit = textureSize / SPRITE_SIZE;
            
            Sprite vignetteSprite = Sprite.Create(vignetteTexture, 
                new Rect(0, 0, textureSize, textureSize), 
                new Vector2(0.5f, 0.5f),
                pixels_per_unit);
            
            vignetteRenderer.sprite = vignetteSprite;
            vignetteRenderer.sortingLayerName = "MostFront";
            // The high sorting order on the front layer draws the vignette above other sprites
            // there.
            vignetteRenderer.sortingOrder = 30000;
            
            // Starts fully transparent and inactive. Update raises the alpha from 0.
            Color c = vignetteRenderer.color;
            c.a = 0f;
            vignetteRenderer.color = c;
            
            vignetteObject.SetActive(false);
            isInitialized = true;
        }
        
        private Texture2D CreateVignetteTexture(int size)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            float center = size / 2f;
            
            // Переводим мировые единицы (CLEAR_RADIUS, FADE_WIDTH) в пиксели текстуры
            // pixels = world units * (textureSize / SPRITE_SIZE)
            float clearRadiusPixels = CLEAR_RADIUS * (size / SPRITE_SIZE);
            // Example: 5 × (256 / 500) gives 2.56 pixels of clear radius, and (5 + 3) × 0.512 ≈
            // 4.1 pixels is where full darkness begins. Bilinear filtering smooths this small ring
            // when it is stretched.
            float fadeEndPixels = (CLEAR_RADIUS + FADE_WIDTH) * (size / SPRITE_SIZE);
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = x - center;
                    float dy = y - center;
                    // Distance in texture pixels
                    float distance = Mathf.Sqrt(dx * dx + dy * dy);
                    
                    float alpha;
                    
                    if (distance <= clearRadiusPixels)
                    {
                        // Inside clear circle
                        alpha = 0f;
                    }
                    else if (distance <= fadeEndPixels)
                    {
                        // In gradient zone
                        float fadeProgress = (distance - clearRadiusPixels) / (fadeEndPixels - clearRadiusPixels);
                        // Smoothstep: a progress of 0.5 gives 0.5 × 0.5 × 2 = 0.5. Its slope is
                        // zero at both ends, so the ring has no hard edge.
                        alpha = fadeProgress * fadeProgress * (3f - 2f * fadeProgress);
                    }
                    else
                    {
                        // Outside - full darkness
                        alpha = 1f;
                    }
                    
                    // Near-black with a slight blue tint. Only alpha varies with distance.
                    tex.SetPixel(x, y, new Color(0.01f, 0.01f, 0.03f, alpha));
                }
            }
            
            tex.Apply();
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            
            return tex;
        }
        
        public void ApplyEffect(float duration)
        {
            if (player == null)
            {
                player = GetComponent<Player>();
            }
            
            if (data == null)
            {
                data = GetComponent<CharacterData>();
            }
            
            // Returns with no effect if the player or its view can't be found.
            if (player == null || player.data == null || player.data.view == null)
            {
                return;
            }
            
            if (data != null && data.dead)
            {
                return;
            }
            
            // Same rule as the icon: a hit never shortens a longer remaining time.
            effectTimer = Mathf.Max(effectTimer, duration);
            targetIntensity = 1f;
            effectActive = true;
            
            if (statusEffect == null)
            {
                statusEffect = gameObject.GetOrAddComponent<FadeoutStatusEffect>();
            }
            
            if (statusEffect != null)
            {
                // The icon gets the same duration, so both visuals run on equal timers.
                statusEffect.ApplyEffect(duration);
            }
            
            if (player.data.view.IsMine)
            {
                // Builds the vignette here if Start has not run yet, as when the component was
                // just added by the RPC in the same frame.
                if (!isInitialized) CreateVignetteVisual();
                if (vignetteObject != null)
                {
                    vignetteObject.SetActive(true);
                    // Centers the vignette on the player at once, so its first visible frame is in
                    // the right place.
                    vignetteObject.transform.position = transform.position;
                }
            }
        }
        
        private void Update()
        {
            // Only the owning client animates the vignette. On other clients Update stops here.
            if (player == null || player.data == null || player.data.view == null || !player.data.view.IsMine)
                return;
            
            if (!isInitialized || vignetteRenderer == null) return;
            
            // While the player is dead the vignette is hidden but intensity is not reset. The
            // revive handler clears the rest.
            if (data != null && data.dead)
            {
                HideVignette();
                return;
            }
            
            // Shortcut when there is nothing to fade and no active effect.
            if (!effectActive && currentIntensity <= 0.01f) return;
            
            if (effectActive && effectTimer > 0)
            {
                effectTimer -= Time.deltaTime;
                // When the timer runs out, effectActive goes false and intensity fades toward 0
                // over FADE_OUT_TIME.
                if (effectTimer <= 0)
                {
                    effectTimer = 0;
                    targetIntensity = 0f;
                    effectActive = false;
                }
            }
            
            // Example: at 60 fps, fading in moves intensity by 1/0.3/60 ≈ 0.056 per frame and
            // reaches 1 in 0.3 s. Fading out takes 0.5 s.
            float speed = (targetIntensity > currentIntensity) 
                ? 1f / FADE_IN_TIME 
                : 1f / FADE_OUT_TIME;
            
            currentIntensity = Mathf.MoveTowards(currentIntensity, targetIntensity, speed * Time.deltaTime);
            
            if (vignetteRenderer != null)
            {
                Color c = vignetteRenderer.color;
                c.a = currentIntensity * MAX_OPACITY;
                vignetteRenderer.color = c;
            }
            
            // Once the fade-out drops below 0.01 the object is deactivated, and the shortcut above
            // skips later frames.
            if (currentIntensity <= 0.01f && !effectActive)
            {
                HideVignette();
            }
            
            if (vignetteObject != null && vignetteObject.activeSelf)
            {
                // The vignette is not parented to the player, so it is moved to the player's
                // position each frame.
                vignetteObject.transform.position = transform.position;
            }
        }
        
        private void HideVignette()
        {
            if (vignetteObject != null && vignetteObject.activeSelf)
                vignetteObject.SetActive(false);
        }
        
        /// <summary>
        /// Resets at once, skipping the fade-out, and clears the icon too.
        /// </summary>
        public void ClearEffect()
        {
            effectTimer = 0;
            targetIntensity = 0f;
            effectActive = false;
            currentIntensity = 0f;
            
            if (vignetteRenderer != null)
            {
                Color c = vignetteRenderer.color;
                c.a = 0f;
                vignetteRenderer.color = c;
            }
            
            HideVignette();
            
            if (statusEffect != null)
            {
                statusEffect.ClearEffect();
            }
        }
        
        /// <summary>
        /// True only while the effect runs and the darkness is above 10% intensity. On non-owner
        /// clients intensity stays 0, so this is false there.
        /// </summary>
        public bool IsActive() => effectActive && currentIntensity > 0.1f;
        public float GetRemainingTime() => effectTimer;
        
        private System.Collections.IEnumerator OnPointStart(IGameModeHandler gm)
        {
            ClearEffect();
            yield break;
        }
        private System.Collections.IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            ClearEffect();
            yield break;
        }
        private System.Collections.IEnumerator OnGameStart(IGameModeHandler gm)
        {
            ClearEffect();
            yield break;
        }
        
        private void OnDestroy()
        {
            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }

            GameModeManager.RemoveHook("PointStart", OnPointStart);
            GameModeManager.RemoveHook("PointEnd", OnPointEnd);
            GameModeManager.RemoveHook("GameStart", OnGameStart);
            if (vignetteObject != null) Destroy(vignetteObject);
            // The texture was created with new Texture2D, so it is destroyed explicitly along with
            // the object.
            if (vignetteTexture != null) Destroy(vignetteTexture);
        }

        /// <summary>
        /// Disabling the component ends any blindness at once.
        /// </summary>
        private void OnDisable() { ClearEffect(); }
    }
}
