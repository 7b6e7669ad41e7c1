/*
 * Shows a purple eye icon over a player while they are blinded. The eye sprite is drawn in code
 * into a static texture that every instance shares. On Start, each instance builds an outline
 * child and an icon child under a hidden root. ApplyEffect starts or extends the timer and sets a
 * target scale of 1; Update counts the timer down, eases the root's scale toward the target and
 * hides the root once it has shrunk away. Point start, point end, game start, death and disabling
 * reset the icon at once through ClearEffect.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;

namespace DalbeVel.Cards
{
    public class FadeoutStatusEffect : MonoBehaviour
    {
        // Иконка глаза (фиолетовый)
        private static readonly Color ICON_COLOR = new Color(0.85f, 0.3f, 1f, 1f);
        // Черная обводка
        private static readonly Color OUTLINE_COLOR = new Color(0.05f, 0f, 0.1f, 1f);
        
        // Размеры иконки
        private const float EFFECT_HEIGHT = 0f;
        private const float EFFECT_BASE_SIZE = 0.45f;
        private const float EFFECT_SCALE_MULTIPLIER = 3f;
        /// <summary>
        /// Equals EFFECT_BASE_SIZE times EFFECT_SCALE_MULTIPLIER. Only this product is used, as the
        /// icon's scale.
        /// </summary>
        private const float EFFECT_SIZE = 1.35f;        // 0.45 × 3
        
        /// <summary>
        /// Seconds for a full 0-to-1 scale-in and 1-to-0 scale-out. Update turns them into rates.
        /// </summary>
        private const float SCALE_IN_TIME = 0.15f;
        private const float SCALE_OUT_TIME = 0.2f;
        
        private Player player;
        private CharacterData data;
        private GameObject effectRoot;
        private SpriteRenderer iconRenderer;
        private SpriteRenderer outlineRenderer;
        /// <summary>
        /// currentScale eases toward targetScale each frame. effectTimer holds the seconds left
        /// before targetScale drops back to 0.
        /// </summary>
        private float effectTimer = 0f;
        private float currentScale = 0f;
        private float targetScale = 0f;
        private bool effectActive = false;
        
        /// <summary>
        /// Static, so the texture and sprite are built once and shared by every player's icon.
        /// </summary>
        private static Texture2D eyeTexture;
        private static Sprite eyeSprite;
        
        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            
            // Hooks are added per instance and removed in OnDestroy with the same delegates.
            GameModeManager.AddHook("PointStart", OnPointStart);
            GameModeManager.AddHook("PointEnd", OnPointEnd);
            GameModeManager.AddHook("GameStart", OnGameStart);
        }
        
        private void Start()
        {
            CreateVisual();
        }
        
        private static void CreateSharedTexture()
        {
            // Skips rebuilding when an earlier instance already made the texture.
            if (eyeTexture != null) return;
            
            int size = 64;
            eyeTexture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color transparent = new Color(0, 0, 0, 0);
            

            // Every pixel starts transparent, because the passes below only raise alpha through
            // SetPixelBlend.
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    eyeTexture.SetPixel(x, y, transparent);
            
            float cx = size / 2f;
            float cy = size / 2f;
            float eyeWidth = size * 0.4f;
            float eyeHeight = size * 0.2f;
            float pupilRadius = size * 0.12f;
            float lashWidth = size * 0.06f;
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = (x - cx) / eyeWidth;
                    float dy = (y - cy) / eyeHeight;
                    // Absolute x plus squared y gives a lens shape, pointed at the ends and
                    // rounded top and bottom. On the center column (dx 0), a dy of about 0.92
                    // gives dist 0.85, the brightest part of the rim.
                    float dist = Mathf.Abs(dx) + dy * dy;
                    
                    if (dist > 0.7f && dist < 1f)
                    {
                        // Alpha peaks at 1 where dist is 0.85 and falls to 0 at the band edges 0.7
                        // and 1, which softens the rim.
                        float alpha = 1f - Mathf.Abs(dist - 0.85f) / 0.15f;
                        SetPixelBlend(x, y, Mathf.Clamp01(alpha));
                    }
                    
                    float pupilDist = Mathf.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
                    if (pupilDist < pupilRadius)
                    {
                        // The pupil is nearly opaque: alpha 1 at its center down to 0.7 at its
                        // 7.68-pixel radius.
                        float alpha = 1f - (pupilDist / pupilRadius) * 0.3f;
                        SetPixelBlend(x, y, alpha);
                    }
                }
            }
            
            // Ресницы под ДИАГОНАЛЬЮ (45 градусов)
            float angle = -45f * Mathf.Deg2Rad;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);
            
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float localX = x - cx;
                    float localY = y - cy;
                    
                    // Поворачиваем координаты
                    float rotX = -localX * sin + localY * cos;
                    // Because sin equals -cos here, rotX is proportional to localX + localY. It
                    // measures distance from the diagonal through the center running top-left to
                    // bottom-right, and rotY measures position along that diagonal.
                    float rotY = localX * cos + localY * sin;
                    
                    float lashDist = Mathf.Abs(rotX);
                    if (lashDist < lashWidth)
                    {
                        float lashYNorm = Mathf.Abs(rotY);
                        // The stroke reaches about 24 pixels each way from the center and is about
                        // 3.84 pixels wide on each side of the diagonal.
                        if (lashYNorm < size * 0.38f)
                        {
                            float alpha = 1f - (lashDist / lashWidth);
                            // The square root widens the bright core of the stroke compared with a
                            // linear fall-off.
                            alpha = Mathf.Pow(alpha, 0.5f);
                            SetPixelBlend(x, y, alpha);
                        }
                    }
                }
            }
            
            // Apply uploads the SetPixel changes. Without it the sprite would not show them.
            eyeTexture.Apply();
            eyeTexture.filterMode = FilterMode.Bilinear;
            eyeTexture.wrapMode = TextureWrapMode.Clamp;
            
            // Pixels per unit equals the texture size, so the sprite is 1 world unit across before
            // the child scales apply.
            eyeSprite = Sprite.Create(eyeTexture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
        }
        
        private static void SetPixelBlend(int x, int y, float alpha)
        {
            Color oldColor = eyeTexture.GetPixel(x, y);
            // Keeps the larger alpha where shapes overlap, so later passes never erase earlier
            // ones. The color is always white, so each renderer's tint sets the final color.
            float newAlpha = Mathf.Max(oldColor.a, alpha);
            eyeTexture.SetPixel(x, y, new Color(1f, 1f, 1f, newAlpha));
        }
        
        private void CreateVisual()
        {
            // The visual is built once, and only when a Player is present. If the sprite could not
            // be made, nothing is created and ApplyEffect returns early.
            if (effectRoot != null) return;
            if (player == null) return;
            
            CreateSharedTexture();
            
            if (eyeSprite == null) return;
            
            effectRoot = new GameObject($"FadeoutEffect_P{player.playerID}");
            effectRoot.transform.SetParent(transform);
            effectRoot.transform.localPosition = new Vector3(0, EFFECT_HEIGHT, 0);
            // Starts at zero scale and inactive, so the first ApplyEffect grows the icon in from
            // nothing.
            effectRoot.transform.localScale = Vector3.zero;
            
            // Создаем ЧЕРНЫЙ ОБВОДОЧНЫЙ глаз (чуть больше)
            GameObject outlineObj = new GameObject("Outline");
            outlineObj.transform.SetParent(effectRoot.transform);
            outlineObj.transform.localPosition = Vector3.zero;
            // 1.62 is 1.2 times the icon's 1.35, so this dark copy shows as a rim around the icon.
            // Its sorting order of 999 keeps it behind the icon's 1000.
            outlineObj.transform.localScale = Vector3.one * 1.62f;
            outlineRenderer = outlineObj.AddComponent<SpriteRenderer>();
            outlineRenderer.sprite = eyeSprite;
            outlineRenderer.color = OUTLINE_COLOR;
            outlineRenderer.sortingLayerName = "MostFront";
            outlineRenderer.sortingOrder = 999;
            
            // Создаем ФИОЛЕТОВЫЙ глаз
            GameObject iconObj = new GameObject("Icon");
            iconObj.transform.SetParent(effectRoot.transform);
            iconObj.transform.localPosition = Vector3.zero;
            iconObj.transform.localScale = Vector3.one * EFFECT_SIZE;
            iconRenderer = iconObj.AddComponent<SpriteRenderer>();
            iconRenderer.sprite = eyeSprite;
            iconRenderer.color = ICON_COLOR;
            iconRenderer.sortingLayerName = "MostFront";
            iconRenderer.sortingOrder = 1000;
            
            effectRoot.SetActive(false);
        }
        
        public void ApplyEffect(float duration)
        {
            if (player == null) player = GetComponent<Player>();
            if (data == null) data = GetComponent<CharacterData>();
            if (player == null) return;
            
            // Dead players do not get the icon.
            if (data != null && data.dead) return;
            
            if (effectRoot == null) CreateVisual();
            if (effectRoot == null) return;
            
            // Taking the maximum lets a new hit extend a shorter remaining time but never shorten
            // a longer one. With 1 second left, a 3-second hit gives 3 seconds, not 4.
            effectTimer = Mathf.Max(effectTimer, duration);
            targetScale = 1f;
            if (!effectActive)
            {
                effectActive = true;
                effectRoot.SetActive(true);
            }
        }
        
        private void Update()
        {
            if (effectRoot == null) return;
            
            // Death clears the icon immediately rather than letting it shrink.
            if (data != null && data.dead)
            {
                if (effectActive) ClearEffect();
                return;
            }
            
            if (effectActive && effectTimer > 0)
            {
                effectTimer -= Time.deltaTime;
                if (effectTimer <= 0)
                {
                    effectTimer = 0;
                    targetScale = 0f;
                }
            }
            
            // Growing at 1/0.15 per second reaches full size in 0.15 s. Shrinking at 1/0.2 per
            // second takes 0.2 s.
            float speed = (targetScale > currentScale) ? 1f / SCALE_IN_TIME : 1f / SCALE_OUT_TIME;
            currentScale = Mathf.MoveTowards(currentScale, targetScale, speed * Time.deltaTime);
            
            effectRoot.transform.localScale = Vector3.one * currentScale;
            
            // Скрываем когда масштаб почти 0
            if (currentScale <= 0.01f && targetScale <= 0f)
            {
                // Reached once shrinking brings the scale to 0.01 or below. Snapping to 0 makes
                // the next grow-in start from nothing.
                effectActive = false;
                effectRoot.SetActive(false);
                currentScale = 0f;
            }
        }
        
        
        public void ClearEffect()
        {
            // Resets at once without the shrink animation, unlike timer expiry in Update.
            effectTimer = 0;
            targetScale = 0f;
            currentScale = 0f;
            effectActive = false;
            
            if (effectRoot != null)
            {
                effectRoot.transform.localScale = Vector3.zero;
                effectRoot.SetActive(false);
            }
        }
        
        public bool IsActive() => effectActive;
        public float GetRemainingTime() => effectTimer;
        
        /// <summary>
        /// Each hook only clears the icon and finishes at once, so a blind does not carry across
        /// points or games.
        /// </summary>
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
        
        private void OnDisable()
        {
            if (effectRoot != null)
                effectRoot.transform.localScale = Vector3.zero;
            ClearEffect();
        }

        private void OnDestroy()
        {
            // Removing the hooks stops the game-mode manager from calling into a destroyed
            // component. The icon root is destroyed along with it.
            GameModeManager.RemoveHook("PointStart", OnPointStart);
            GameModeManager.RemoveHook("PointEnd", OnPointEnd);
            GameModeManager.RemoveHook("GameStart", OnGameStart);
            if (effectRoot != null) Destroy(effectRoot);
        }
    }
}
