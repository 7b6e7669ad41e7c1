/*
 * Builds, tracks and tears down loot pickups, drawing all their visuals from code. SpawnPickup
 * assembles a pickup object with layered sprites, an optional label, a trigger collider and a
 * LootRunnerPickup component. Pickups enter the Pickups table through RegisterPickup and leave it
 * through RemovePickup or ClearPointEffects. StartPointEffects and ClearPointEffects bracket a
 * point: the first raises PointActive and asks each spawner for its first pickup, and the second
 * lowers it and destroys pickups and buff effects. Sprites and the one material are generated
 * lazily and cached in static fields.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

namespace DalbeVel.Cards
{
    public static class LootRunnerManager
    {
        /// <summary>
        /// Keyed by pickup id, one entry per id; registering a later pickup with the same id
        /// replaces the earlier entry.
        /// </summary>
        private static readonly Dictionary<int, LootRunnerPickup> Pickups = new Dictionary<int, LootRunnerPickup>();
        /// <summary>
        /// One generated icon sprite per buff type, built on first request and then reused.
        /// </summary>
        private static readonly Dictionary<LootRunnerBuffType, Sprite> PickupIconSprites = new Dictionary<LootRunnerBuffType, Sprite>();
        private static Sprite pickupGlowSprite;
        private static Sprite pickupRingSprite;
        private static Material pickupMaterial;
        /// <summary>
        /// Set true by StartPointEffects and false by ClearPointEffects; nothing else here changes
        /// it.
        /// </summary>
        public static bool PointActive { get; private set; }

        public static void SpawnPickup(int pickupId, int ownerPlayerId, LootRunnerBuffType buffType, Vector2 position)
        {
            // Any pickup already registered under this id is destroyed first, so spawning the same
            // id again replaces it instead of leaving a duplicate.
            RemovePickup(pickupId);

            var go = new GameObject($"LootRunnerPickup_{pickupId}");
            go.transform.position = position;
            go.transform.localScale = Vector3.one * 0.77f;
            // NameToLayer returns -1 when the layer does not exist, and in that case the object
            // keeps its default layer.
            var pickupLayer = LayerMask.NameToLayer("PlayerObjectCollider");
            if (pickupLayer >= 0) go.layer = pickupLayer;

            var ownerColor = GetOwnerColor(ownerPlayerId);
            var readableOwnerColor = GetReadableOwnerColor(ownerColor);
            var pickupEffectColor = GetPickupEffectColor(ownerPlayerId, buffType);

            // Four renderers stack on the MostFront sorting layer at orders 117 to 120, back to
            // front: a dark translucent halo, the owner-colored glow, the ring and the icon. The
            // optional label sits above them at 121.
            var haloGo = new GameObject("ContrastHalo");
            haloGo.transform.SetParent(go.transform, false);
            haloGo.transform.localScale = Vector3.one * 2.25f;
            var halo = haloGo.AddComponent<SpriteRenderer>();
            halo.sprite = GetPickupGlowSprite();
            halo.material = GetPickupMaterial();
            halo.color = new Color(0.01f, 0.012f, 0.014f, 0.5f);
            halo.sortingLayerName = "MostFront";
            halo.sortingOrder = 117;

            var glowGo = new GameObject("Glow");
            glowGo.transform.SetParent(go.transform, false);
            glowGo.transform.localScale = Vector3.one * 1.7f;
            var glow = glowGo.AddComponent<SpriteRenderer>();
            glow.sprite = GetPickupGlowSprite();
            glow.material = GetPickupMaterial();
            // The glow uses the owner's team color after GetReadableOwnerColor has lifted it, so
            // the owner stays recognizable against the background.
            glow.color = new Color(readableOwnerColor.r, readableOwnerColor.g, readableOwnerColor.b, 0.52f);
            glow.sortingLayerName = "MostFront";
            glow.sortingOrder = 118;

            var ringGo = new GameObject("ContrastRing");
            ringGo.transform.SetParent(go.transform, false);
            ringGo.transform.localScale = Vector3.one * 1.42f;
            var ring = ringGo.AddComponent<SpriteRenderer>();
            ring.sprite = GetPickupRingSprite();
            ring.material = GetPickupMaterial();
            // The ring color signals ownership, not buff type; GetPickupEffectColor decides it.
            ring.color = new Color(pickupEffectColor.r, pickupEffectColor.g, pickupEffectColor.b, 0.92f);
            ring.sortingLayerName = "MostFront";
            ring.sortingOrder = 119;

            var icon = go.AddComponent<SpriteRenderer>();
            icon.sprite = GetPickupIconSprite(buffType);
            icon.material = GetPickupMaterial();
            icon.color = Color.white;
            icon.sortingLayerName = "MostFront";
            icon.sortingOrder = 120;

            // The three-letter label is built only for the local player's own pickups online, or
            // for every pickup offline.
            if (ShouldShowPickupText(ownerPlayerId))
            {
                var textGo = new GameObject("BuffCode");
                textGo.transform.SetParent(go.transform, false);
                textGo.transform.localPosition = new Vector3(0f, -0.02f, -0.01f);
                var text = textGo.AddComponent<TextMesh>();
                text.text = GetBuffCode(buffType);
                text.anchor = TextAnchor.MiddleCenter;
                text.alignment = TextAlignment.Center;
                text.characterSize = 0.18f;
                text.fontSize = 42;
                text.color = Color.white;
                var textRenderer = textGo.GetComponent<MeshRenderer>();
                if (textRenderer != null)
                {
                    textRenderer.sortingLayerName = "MostFront";
                    textRenderer.sortingOrder = 121;
                }
            }

            // A trigger rather than a solid collider, so players pass through it. The kinematic
            // Rigidbody2D with zero gravity holds it in place while still letting Unity report
            // trigger contacts.
            var collider = go.AddComponent<CircleCollider2D>();
            collider.isTrigger = true;
            collider.radius = 0.55f;

            var rb = go.AddComponent<Rigidbody2D>();
            rb.isKinematic = true;
            rb.gravityScale = 0f;

            var pickup = go.AddComponent<LootRunnerPickup>();
            pickup.HaloRenderer = halo;
            pickup.GlowRenderer = glow;
            pickup.RingRenderer = ring;
            pickup.IconRenderer = icon;
            // SpawnPickup never adds to Pickups itself; only RegisterPickup does, so RemovePickup
            // and ClearPointEffects can see a pickup only after it has been registered.
            pickup.Initialize(pickupId, ownerPlayerId, buffType);
        }

        public static void RegisterPickup(LootRunnerPickup pickup)
        {
            // Null is ignored, and a second pickup with the same id overwrites the entry without
            // destroying the first object.
            if (pickup == null) return;
            Pickups[pickup.PickupId] = pickup;
        }

        public static void RemovePickup(int pickupId)
        {
            if (!Pickups.TryGetValue(pickupId, out var pickup)) return;
            Pickups.Remove(pickupId);
            // The check uses Unity's overloaded null test, so a pickup object that is already
            // destroyed is dropped from the table without a second Destroy.
            if (pickup != null) Object.Destroy(pickup.gameObject);
        }

        public static void ClearPointEffects()
        {
            PointActive = false;
            // Iterates a copy of the values, then empties the table; entries whose objects are
            // already gone are skipped.
            foreach (var pickup in Pickups.Values.ToList())
            {
                if (pickup != null) Object.Destroy(pickup.gameObject);
            }
            Pickups.Clear();

            // Destroys only the LootRunnerBuffEffect components, not the objects they sit on;
            // FindObjectsOfType returns active objects only.
            foreach (var effect in Object.FindObjectsOfType<LootRunnerBuffEffect>())
                Object.Destroy(effect);
        }

        /// <summary>
        /// Because this is an iterator, its body runs only when the enumerator is advanced, for
        /// example by StartCoroutine or a game-mode hook; calling it on its own does nothing.
        /// </summary>
        public static IEnumerator StartPointEffects()
        {
            PointActive = true;
            foreach (var spawner in Object.FindObjectsOfType<LootRunnerSpawner>())
            {
                if (spawner != null) spawner.SpawnInitialPickup();
            }
            yield break;
        }

        private static Sprite GetPickupIconSprite(LootRunnerBuffType buffType)
        {
            if (PickupIconSprites.TryGetValue(buffType, out var cachedSprite)) return cachedSprite;

            var texture = new Texture2D(48, 48, TextureFormat.RGBA32, false);
            var iconColor = GetBuffIconColor(buffType);
            var outlineColor = new Color(0.02f, 0.02f, 0.02f, 0.95f);
            var fillColor = new Color(iconColor.r, iconColor.g, iconColor.b, 1f);
            var glyphColor = Color.white;
            // 23.5 lies midway between the two middle pixels of a 48-pixel row, so distances are
            // symmetric about the center.
            var center = new Vector2(23.5f, 23.5f);

            for (var y = 0; y < 48; y++)
            {
                for (var x = 0; x < 48; x++)
                {
                    var point = new Vector2(x, y);
                    var distance = Vector2.Distance(point, center);
                    var disc = distance <= 18f;
                    var rim = distance > 15.5f && distance <= 18.5f;
                    // Glyph tests take coordinates relative to pixel (24,24), so glyph x and y run
                    // from -24 to 23.
                    var icon = IsBuffIconPixel(buffType, x - 24, y - 24);
                    // A pixel counts as outline when any of its four direct neighbours is a glyph
                    // pixel, which gives a one-pixel dark border around the white glyph.
                    var outline = IsBuffIconPixel(buffType, x - 25, y - 24)
                        || IsBuffIconPixel(buffType, x - 23, y - 24)
                        || IsBuffIconPixel(buffType, x - 24, y - 25)
                        || IsBuffIconPixel(buffType, x - 24, y - 23);

                    // The order of these checks sets precedence: glyph, outline, rim, disc, then
                    // transparent. Example: pixel (42,24) lies 18.5 from the center, inside the
                    // rim band (15.5, 18.5] but outside the disc (at most 18), so it is white
                    // unless the glyph or outline claims it.
                    if (icon)
                    {
                        texture.SetPixel(x, y, glyphColor);
                    }
                    else if (outline)
                    {
                        texture.SetPixel(x, y, outlineColor);
                    }
                    else if (rim)
                    {
                        texture.SetPixel(x, y, glyphColor);
                    }
                    else if (disc)
                    {
                        texture.SetPixel(x, y, fillColor);
                    }
                    else
                    {
                        texture.SetPixel(x, y, Color.clear);
                    }
                }
            }

            texture.Apply();
            // 24 pixels per unit makes the sprite two world units across, pivoted at its center,
            // before the 0.77 root scale is applied.
            var sprite = Sprite.Create(texture, new Rect(0f, 0f, 48f, 48f), new Vector2(0.5f, 0.5f), 24f);
            PickupIconSprites[buffType] = sprite;
            return sprite;
        }

        private static bool ShouldShowPickupText(int ownerPlayerId)
        {
            // Online, the label shows only when the owner's photon view is local; an owner id not
            // found in PlayerManager gives false.
            if (PhotonNetwork.OfflineMode) return true;

            var pickupPlayer = PlayerManager.instance?.players?.FirstOrDefault(p => p.playerID == ownerPlayerId);
            return pickupPlayer != null && pickupPlayer.data != null && pickupPlayer.data.view != null && pickupPlayer.data.view.IsMine;
        }

        private static Color GetPickupEffectColor(int ownerPlayerId, LootRunnerBuffType buffType)
        {
            var pickupPlayer = PhotonNetwork.OfflineMode
                ? null
                : PlayerManager.instance?.players?.FirstOrDefault(p => p.playerID == ownerPlayerId);
            var isLocalFriendlyPickup = PhotonNetwork.OfflineMode
                || (pickupPlayer != null && pickupPlayer.data != null && pickupPlayer.data.view != null && pickupPlayer.data.view.IsMine);

            // Local or offline pickups get the Ammo buff green and all others a red, whatever
            // their own buff type.
            return isLocalFriendlyPickup ? GetPickupBuffColor(LootRunnerBuffType.Ammo) : new Color(1f, 0.15f, 0.12f, 1f);
        }

        private static bool IsBuffIconPixel(LootRunnerBuffType buffType, int x, int y)
        {
            switch (buffType)
            {
                case LootRunnerBuffType.MoveSpeed:
                    return IsMoveSpeedIconPixel(x, y);
                case LootRunnerBuffType.Damage:
                    return IsDamageIconPixel(x, y);
                case LootRunnerBuffType.AttackSpeed:
                    return IsAttackSpeedIconPixel(x, y);
                case LootRunnerBuffType.BulletSpeed:
                    return IsBulletSpeedIconPixel(x, y);
                case LootRunnerBuffType.Ammo:
                    return IsAmmoIconPixel(x, y);
                // Unknown buff types draw no glyph, which leaves only the filled disc and the rim.
                default:
                    return false;
            }
        }

        private static bool IsMoveSpeedIconPixel(int x, int y)
        {
            // Arrow and speed marks pointing right.
            var arrow = x >= -2 && x <= 13 && Mathf.Abs(y) <= 13 - x;
            // The arrowhead above is a triangle whose half-height 13 - x is 15 at x = -2 and 0 at
            // its tip x = 13. This 11-pixel-tall tail overlaps its base, and the three short bars
            // behind it are the speed marks.
            var tail = x >= -14 && x <= 0 && Mathf.Abs(y) <= 5;
            var topMark = x >= -17 && x <= -8 && y >= 9 && y <= 11;
            var middleMark = x >= -20 && x <= -10 && y >= -1 && y <= 1;
            var bottomMark = x >= -17 && x <= -8 && y >= -11 && y <= -9;
            return arrow || tail || topMark || middleMark || bottomMark;
        }

        private static bool IsDamageIconPixel(int x, int y)
        {
            // A diamond of radius 12 with four 7-pixel-wide arms reaching out to 18 in each
            // direction; for example, (0,15) lies only in the top arm.
            var diamond = Mathf.Abs(x) + Mathf.Abs(y) <= 12;
            var top = Mathf.Abs(x) <= 3 && y >= 8 && y <= 18;
            var bottom = Mathf.Abs(x) <= 3 && y <= -8 && y >= -18;
            var left = Mathf.Abs(y) <= 3 && x <= -8 && x >= -18;
            var right = Mathf.Abs(y) <= 3 && x >= 8 && x <= 18;
            return diamond || top || bottom || left || right;
        }

        private static bool IsAttackSpeedIconPixel(int x, int y)
        {
            // Chevron rapid-fire icon.
            var upper = x >= -4 && x <= 8 && y >= (-2 * x - 2) && y <= (-2 * x + 12);
            // Two parallel strips with slope -2. The upper strip lies between y = -2x - 2 and y =
            // -2x + 12, and this lower one between y = -2x - 16 and y = -2x - 2, so they meet
            // along y = -2x - 2. A small 5 by 9 block covers the middle. Example: (0,5) is in the
            // upper strip because -2 <= 5 <= 12.
            var lower = x >= -8 && x <= 4 && y >= (-2 * x - 16) && y <= (-2 * x - 2);
            var center = x >= -2 && x <= 2 && y >= -4 && y <= 4;
            return upper || lower || center;
        }

        private static bool IsBulletSpeedIconPixel(int x, int y)
        {
            // Bullet with speed marks pointing right.
            var body = x >= -12 && x <= 8 && Mathf.Abs(y) <= 5;
            // The nose triangle's half-height 16 - x is 10 at x = 6 and 0 at x = 16, and it
            // overlaps the body from x = 6 to 8.
            var nose = x >= 6 && x <= 16 && Mathf.Abs(y) <= 16 - x;
            var topMark = x >= -19 && x <= -10 && y >= 9 && y <= 11;
            var middleMark = x >= -21 && x <= -11 && y >= -1 && y <= 1;
            var bottomMark = x >= -19 && x <= -10 && y >= -11 && y <= -9;
            return body || nose || topMark || middleMark || bottomMark;
        }

        private static bool IsAmmoIconPixel(int x, int y)
        {
            // The body rectangle loses its upper-right corner (x >= 4, y from 5 to 12) to the
            // shoulder test, but the cap band from y = 10 to 15 is added back across x = -10 to
            // 10.
            var body = x >= -8 && x <= 8 && y >= -15 && y <= 12;
            var shoulder = x >= 4 && y >= 5 && y <= 12;
            var cap = x >= -10 && x <= 10 && y >= 10 && y <= 15;
            var stem = x >= -4 && x <= 4 && y >= -7 && y <= -5;
            var triggerPost = x >= -4 && x <= 4 && y >= 0 && y <= 2;
            return (body && !shoulder) || cap || stem || triggerPost;
        }

        private static Color GetBuffIconColor(LootRunnerBuffType buffType)
        {
            // Disc fill colors; these match GetPickupBuffColor for every named type and differ
            // only in the fallback, which is white here.
            switch (buffType)
            {
                case LootRunnerBuffType.MoveSpeed:
                    return new Color(0.1f, 0.75f, 1f, 1f);
                case LootRunnerBuffType.Damage:
                    return new Color(1f, 0.18f, 0.12f, 1f);
                case LootRunnerBuffType.AttackSpeed:
                    return new Color(1f, 0.85f, 0.05f, 1f);
                case LootRunnerBuffType.BulletSpeed:
                    return new Color(0.45f, 0.35f, 1f, 1f);
                case LootRunnerBuffType.Ammo:
                    return new Color(0.2f, 1f, 0.35f, 1f);
                default:
                    return Color.white;
            }
        }

        private static Color GetPickupBuffColor(LootRunnerBuffType buffType)
        {
            switch (buffType)
            {
                case LootRunnerBuffType.MoveSpeed:
                    return new Color(0.1f, 0.75f, 1f, 1f);
                case LootRunnerBuffType.Damage:
                    return new Color(1f, 0.18f, 0.12f, 1f);
                case LootRunnerBuffType.AttackSpeed:
                    return new Color(1f, 0.85f, 0.05f, 1f);
                case LootRunnerBuffType.BulletSpeed:
                    return new Color(0.45f, 0.35f, 1f, 1f);
                case LootRunnerBuffType.Ammo:
                    return new Color(0.2f, 1f, 0.35f, 1f);
                default:
                    return new Color(0.55f, 1f, 0.85f, 1f);
            }
        }

        private static Color GetPickupDebuffColor(LootRunnerBuffType buffType)
        {
            var baseColor = GetPickupBuffColor(buffType);
            // Keeps red at least 0.75 and quarters green and blue; Ammo (0.2, 1, 0.35) becomes
            // (0.75, 0.25, 0.0875).
            return new Color(Mathf.Max(0.75f, baseColor.r), baseColor.g * 0.25f, baseColor.b * 0.25f, 1f);
        }

        private static string GetBuffCode(LootRunnerBuffType buffType)
        {
            // Three-letter labels for the named types; any other value falls back to a two-letter
            // label.
            switch (buffType)
            {
                case LootRunnerBuffType.MoveSpeed:
                    return "SPD";
                case LootRunnerBuffType.Damage:
                    return "DMG";
                case LootRunnerBuffType.AttackSpeed:
                    return "ATK";
                case LootRunnerBuffType.BulletSpeed:
                    return "BSP";
                case LootRunnerBuffType.Ammo:
                    return "AMO";
                default:
                    return "LR";
            }
        }

        private static Sprite GetPickupGlowSprite()
        {
            if (pickupGlowSprite != null) return pickupGlowSprite;

            var texture = new Texture2D(48, 48, TextureFormat.RGBA32, false);
            var center = new Vector2(23.5f, 23.5f);

            for (var y = 0; y < 48; y++)
            {
                for (var x = 0; x < 48; x++)
                {
                    var distance = Vector2.Distance(new Vector2(x, y), center);
                    // Alpha falls off as the square of (1 - d/23): 1 at the center, 0.25 at d =
                    // 11.5, and 0 at 23 and beyond, so the corners are fully clear.
                    var alpha = Mathf.Clamp01(1f - (distance / 23f));
                    alpha *= alpha;
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }

            texture.Apply();
            pickupGlowSprite = Sprite.Create(texture, new Rect(0f, 0f, 48f, 48f), new Vector2(0.5f, 0.5f), 24f);
            return pickupGlowSprite;
        }

        private static Sprite GetPickupRingSprite()
        {
            if (pickupRingSprite != null) return pickupRingSprite;

            var texture = new Texture2D(48, 48, TextureFormat.RGBA32, false);
            var center = new Vector2(23.5f, 23.5f);

            for (var y = 0; y < 48; y++)
            {
                for (var x = 0; x < 48; x++)
                {
                    var point = new Vector2(x, y);
                    var distance = Vector2.Distance(point, center);
                    // ringAlpha peaks at d = 19.5 and falls to 0 at 18.9 and 20.1; the smoothstep
                    // from 18.6 to 19.0 additionally suppresses the inner edge.
                    var ringAlpha = Mathf.Clamp01(1f - Mathf.Abs(distance - 19.5f) / 0.6f);
                    var alphaFalloff = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((distance - 18.6f) / 0.4f));

                    var angle = Mathf.Atan2(y - center.y, x - center.x);
                    // |sin(8θ)| has 16 peaks per turn, so alpha ripples between 0.72 and 1 times
                    // the ring alpha going around; at d = 19.5 it ranges from 0.72 to 1.
                    var dashes = Mathf.Abs(Mathf.Sin(angle * 8f));
                    var alpha = Mathf.Clamp01(ringAlpha * alphaFalloff * (0.72f + dashes * 0.28f));
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }

            texture.Apply();
            pickupRingSprite = Sprite.Create(texture, new Rect(0f, 0f, 48f, 48f), new Vector2(0.5f, 0.5f), 24f);
            return pickupRingSprite;
        }

        private static Material GetPickupMaterial()
        {
            if (pickupMaterial != null) return pickupMaterial;

            // Every pickup renderer shares this single Sprites/Default material, which is created
            // once and kept.
            pickupMaterial = new Material(Shader.Find("Sprites/Default"));
            return pickupMaterial;
        }

        private static Color GetOwnerColor(int ownerPlayerId)
        {
            // The player's team color at alpha 0.95; if no player has this id, white at the same
            // alpha.
            var player = PlayerManager.instance?.players?.FirstOrDefault(p => p.playerID == ownerPlayerId);
            if (player != null)
            {
                var color = player.GetTeamColors().color;
                color.a = 0.95f;
                return color;
            }
            return new Color(1f, 1f, 1f, 0.95f);
        }

        private static Color GetReadableOwnerColor(Color color)
        {
            // Keep the player identity, but lift it away from background-like colors.
            float h, s, v;
            // Raises saturation to at least 0.78 and value to at least 0.92, carrying hue and
            // alpha over. Example: grey (0.2, 0.2, 0.2) has hue 0, so it becomes about (0.92,
            // 0.20, 0.20).
            Color.RGBToHSV(color, out h, out s, out v);
            s = Mathf.Max(s, 0.78f);
            v = Mathf.Max(v, 0.92f);
            var readable = Color.HSVToRGB(h, s, v);
            readable.a = color.a;
            return readable;
        }
    }
}
