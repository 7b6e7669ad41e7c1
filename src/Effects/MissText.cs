/*
 * Draws a short-lived bold text pop-up from a TextMesh plus eight darker copies offset around it
 * as an outline, and animates it for Lifetime seconds. Awake builds the child outline meshes and
 * the main mesh once. Activate places and resets the effect. Each frame, Update turns the timer
 * into a progress value and runs the position, scale, alpha and extra-motion steps in that order,
 * then hides the object once progress reaches 1. Subclasses change only the text, colours, timing
 * constants and the scale or extra-motion steps.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    /// <summary>
    /// Базовый компонент для "всплывающего" текста
    /// </summary>
    public abstract class FloatingTextEffect : MonoBehaviour
    {
        /// <summary>
        /// The main text lives on this GameObject itself, while the outline copies live on child
        /// objects, so the copies follow its position, scale and rotation.
        /// </summary>
        protected TextMesh textMesh = null;
        protected MeshRenderer meshRenderer = null;
        protected TextMesh[] outlineTexts = null;
        protected GameObject[] outlineObjects = null;
        protected const int OUTLINE_COUNT = 8;

        /// <summary>
        /// Position given to Activate. UpdatePosition rebuilds the current position from it every
        /// frame, so offsets added later in the frame never accumulate.
        /// </summary>
        protected Vector3 startPosition;
        /// <summary>
        /// Seconds since Activate. Progress is timer divided by Lifetime, so it runs from 0 towards
        /// 1.
        /// </summary>
        protected float timer = 0f;
        protected bool isActive = false;

        // ==================== НАСТРОЙКИ ====================

        protected abstract string DisplayText { get; }
        protected abstract Color MainColor { get; }
        protected abstract Color OutlineColor { get; }

        /// <summary>
        /// Half-brightness main colour with zero alpha. UpdateAlpha overwrites the alpha anyway and
        /// moves only 70% of the way towards this colour.
        /// </summary>
        protected virtual Color EndColor => new Color(MainColor.r * 0.5f, MainColor.g * 0.5f, MainColor.b * 0.5f, 0f);

        protected virtual float Lifetime => 1.4f;
        protected virtual float FloatSpeed => 2.5f;
        protected virtual int FontSize => 48;
        protected virtual float CharacterSize => 0.15f;
        protected virtual float OutlineOffset => 0.015f;
        protected virtual float InitialScale => 0.3f;
        protected virtual float MaxRotation => 15f;

        // ==================== МЕТОДЫ ====================

        protected virtual void Awake()
        {
            // Both builders read the virtual settings, so a subclass's overrides already apply
            // when the meshes are created.
            CreateOutlines();
            CreateMainText();
        }

        private void CreateOutlines()
        {
            outlineTexts = new TextMesh[OUTLINE_COUNT];
            outlineObjects = new GameObject[OUTLINE_COUNT];

            for (int i = 0; i < OUTLINE_COUNT; i++)
            {
                outlineObjects[i] = new GameObject($"Outline_{i}");
                outlineObjects[i].transform.SetParent(transform);

                // The copies are spread evenly on a circle of radius OutlineOffset. For i = 2 the
                // angle is 2/8 of a full turn, π/2, so with the default offset the copy sits at
                // (0, 0.015, 0.01).
                float angle = (i / (float)OUTLINE_COUNT) * Mathf.PI * 2;
                outlineObjects[i].transform.localPosition = new Vector3(
                    Mathf.Cos(angle) * OutlineOffset,
                    Mathf.Sin(angle) * OutlineOffset,
                    0.01f
                );

                // Each copy uses the same text, size, anchor and style as the main mesh and
                // differs only in colour, so its glyphs line up with the main text apart from the
                // small offset.
                outlineTexts[i] = outlineObjects[i].AddComponent<TextMesh>();
                outlineTexts[i].text = DisplayText;
                outlineTexts[i].fontSize = FontSize;
                outlineTexts[i].characterSize = CharacterSize;
                outlineTexts[i].anchor = TextAnchor.MiddleCenter;
                outlineTexts[i].alignment = TextAlignment.Center;
                outlineTexts[i].color = OutlineColor;
                outlineTexts[i].fontStyle = FontStyle.Bold;

                // === ВАЖНО: Та же сортировка слоёв ===
                MeshRenderer outlineRenderer = outlineObjects[i].GetComponent<MeshRenderer>();
                if (outlineRenderer != null)
                {
                    outlineRenderer.sortingLayerName = "MostFront";
                    outlineRenderer.sortingOrder = 499; // Чуть меньше основного
                }
            }
        }

        private void CreateMainText()
        {
            textMesh = gameObject.AddComponent<TextMesh>();
            textMesh.text = DisplayText;
            textMesh.fontSize = FontSize;
            textMesh.characterSize = CharacterSize;
            textMesh.anchor = TextAnchor.MiddleCenter;
            textMesh.alignment = TextAlignment.Center;
            textMesh.color = MainColor;
            textMesh.fontStyle = FontStyle.Bold;

            meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                // Самый верхний слой
                meshRenderer.sortingLayerName = "MostFront";
                meshRenderer.sortingOrder = 500;
            }
        }

        /// <summary>
        /// Restarts the animation at a world position. It can be called again on a reused object
        /// because it resets the timer, the colours, the scale and a random tilt within
        /// ±MaxRotation degrees.
        /// </summary>
        public virtual void Activate(Vector3 position)
        {
            transform.position = position;
            startPosition = position;
            timer = 0f;
            isActive = true;

            textMesh.color = MainColor;
            for (int i = 0; i < OUTLINE_COUNT; i++)
            {
                outlineTexts[i].color = OutlineColor;
            }

            // Starting value only: the first Update replaces it through UpdateScale.
            transform.localScale = Vector3.one * InitialScale;
            transform.rotation = Quaternion.Euler(0, 0, Random.Range(-MaxRotation, MaxRotation));

            gameObject.SetActive(true);
        }

        protected virtual void Update()
        {
            // Until Activate sets the flag, the object shows its initial meshes and does not
            // animate.
            if (!isActive) return;

            timer += Time.deltaTime;
            float progress = timer / Lifetime;

            // At progress 1 or later the effect hides itself instead of drawing another frame.
            // With the default Lifetime of 1.4, this happens about 1.4 seconds after Activate.
            if (progress >= 1f)
            {
                Deactivate();
                return;
            }

            // UpdatePosition must run before ApplyExtraEffects, because it resets the position
            // that the extra step then offsets.
            UpdatePosition(progress);
            UpdateScale(progress);
            UpdateAlpha(progress);
            ApplyExtraEffects(progress);
        }

        protected virtual void UpdatePosition(float progress)
        {
            // Quadratic ease-out makes the rise fast at first and slow near the top. At progress
            // 0.5, eased is 0.75, so the default text is 1.875 units above its start.
            float eased = 1 - Mathf.Pow(1 - progress, 2f);
            float floatAmount = eased * FloatSpeed;
            transform.position = startPosition + new Vector3(0, floatAmount, 0);
        }

        protected virtual void UpdateScale(float progress)
        {
            // The scale goes through four phases: it grows from InitialScale to 1.5 in the first
            // 10%, settles to 1.2 by 20%, pulses by ±0.05 until 70%, then shrinks to 0.8. For
            // example, progress 0.05 gives t = 0.5 and scale 0.3 + 0.5 × 1.2 = 0.9.
            float scale;
            if (progress < 0.1f)
            {
                float t = progress / 0.1f;
                scale = InitialScale + t * (1.5f - InitialScale);
            }
            else if (progress < 0.2f)
            {
                float t = (progress - 0.1f) / 0.1f;
                scale = 1.5f - t * 0.3f;
            }
            else if (progress < 0.7f)
            {
                float t = (progress - 0.2f) / 0.5f;
                float pulse = Mathf.Sin(t * 10f) * 0.05f;
                scale = 1.2f + pulse;
            }
            else
            {
                float t = (progress - 0.7f) / 0.3f;
                scale = 1.2f - t * 0.4f;
            }

            transform.localScale = Vector3.one * scale;
        }

        protected virtual void UpdateAlpha(float progress)
        {
            float alpha;
            // The text stays fully opaque for the first 60%, then fades along a square-root curve.
            // At progress 0.8 the linear value 0.5 becomes about 0.71, so the fade starts slowly
            // and steepens at the end.
            if (progress < 0.6f)
            {
                alpha = 1f;
            }
            else
            {
                alpha = 1f - (progress - 0.6f) / 0.4f;
                alpha = Mathf.Pow(alpha, 0.5f);
            }

            // Multiplying progress by 0.7 caps the tint at 70% of the way to EndColor by the time
            // the effect ends.
            Color currentColor = Color.Lerp(MainColor, EndColor, progress * 0.7f);
            currentColor.a = alpha;
            textMesh.color = currentColor;

            Color outlineCol = OutlineColor;
            // Outline alpha is 80% of the main alpha, so the outline fades together with the text.
            outlineCol.a = alpha * 0.8f;
            for (int i = 0; i < OUTLINE_COUNT; i++)
            {
                outlineTexts[i].color = outlineCol;
            }
        }

        protected virtual void ApplyExtraEffects(float progress)
        {
            // Adds a horizontal wiggle of up to 0.08 units that shrinks to zero as progress
            // approaches 1, on top of the position UpdatePosition just set.
            float wiggle = Mathf.Sin(timer * 12f) * 0.08f * (1 - progress);
            transform.position += new Vector3(wiggle, 0, 0);
        }

        protected virtual void Deactivate()
        {
            // Hiding the GameObject also stops Update until Activate shows it again.
            isActive = false;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Эффект "MISS" (жёлтый)
    /// </summary>
    public class MissTextEffect : FloatingTextEffect
    {
        protected override string DisplayText => "MISS!";
        protected override Color MainColor => new Color(1f, 1f, 0.2f, 1f);
        protected override Color OutlineColor => new Color(0.1f, 0.1f, 0.1f, 1f);
        /// <summary>
        /// Replaces the default darkening with a shift towards orange as the text fades.
        /// </summary>
        protected override Color EndColor => new Color(1f, 0.5f, 0f, 0f);

        protected override void ApplyExtraEffects(float progress)
        {
            // Keeps the base wiggle, then overwrites the rotation every frame, so this wobble
            // replaces the random tilt set in Activate.
            base.ApplyExtraEffects(progress);

            // Качание при появлении
            float wobble = Mathf.Sin(timer * 8f) * 5f * (1 - progress);
            // Swings up to 5 degrees at 8 rad/s, fading with progress, plus ±0.5 degrees of fresh
            // random jitter each frame.
            transform.rotation = Quaternion.Euler(0, 0, wobble + Random.Range(-0.5f, 0.5f));
        }
    }

    /// <summary>
    /// Эффект "EXECUTED" (красный)
    /// </summary>
    public class ExecuteTextEffect : FloatingTextEffect
    {
        protected override string DisplayText => "EXECUTED!";
        protected override Color MainColor => new Color(1f, 0.1f, 0.1f, 1f);
        protected override Color OutlineColor => new Color(0.2f, 0f, 0f, 1f);
        protected override Color EndColor => new Color(0.5f, 0f, 0f, 0f);

        protected override float Lifetime => 1.6f;
        protected override float FloatSpeed => 2f;
        protected override int FontSize => 52;
        protected override float OutlineOffset => 0.02f;
        protected override float InitialScale => 0.2f;
        protected override float MaxRotation => 10f;

        /// <summary>
        /// Replaces the base curve with a harder punch: the scale goes from 0.2 to 1.8 in the first
        /// 8%, back to 1.3 by 15%, holds steady until 65%, then drops to 0.8. The 0.2 start is a
        /// fixed number that matches this class's InitialScale.
        /// </summary>
        protected override void UpdateScale(float progress)
        {
            // Более резкий пуш при появлении (удар)
            float scale;
            if (progress < 0.08f)
            {
                float t = progress / 0.08f;
                scale = 0.2f + t * 1.6f; // До 1.8x
            }
            else if (progress < 0.15f)
            {
                // For example, progress 0.115 gives t = 0.5 and scale 1.8 − 0.25 = 1.55.
                float t = (progress - 0.08f) / 0.07f;
                scale = 1.8f - t * 0.5f; // Отскок до 1.3x
            }
            else if (progress < 0.65f)
            {
                scale = 1.3f; // Стабильный размер
            }
            else
            {
                float t = (progress - 0.65f) / 0.35f;
                scale = 1.3f - t * 0.5f;
            }

            transform.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// Does not call the base method, so this effect has no horizontal wiggle, and its rotation
        /// stays at the random tilt from Activate.
        /// </summary>
        protected override void ApplyExtraEffects(float progress)
        {
            // Тряска при появлении (удар молотка)
            if (progress < 0.2f)
            {
                // The random jitter range shrinks linearly from ±0.1 units at the start to 0 at
                // progress 0.2. At progress 0.1 it is ±0.05.
                float shake = (1f - progress / 0.2f) * 0.1f;
                transform.position += new Vector3(
                    Random.Range(-shake, shake),
                    Random.Range(-shake, shake),
                    0f
                );
            }
        }
    }
}
