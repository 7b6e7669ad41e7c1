/*
 * Tests for the class cards that grant an extra pick (Calibrate, Immunize, Phenomenal Balance),
 * the immunity cards, and the chess and Necronomicon stat cards. Cards come either by title
 * through the match or through RandomPick, which runs one draw between the PlayerPickStart and
 * PlayerPickEnd hooks so that category blacklists shape it. Calibrated, Afflicted and Stat each
 * turn a label into the stat or effect under test. Most checks set the holder Me against the
 * untouched Enemy, or read the blacklist after cards are picked or removed.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DalbeVel.Cards;
using DalbeVel.Effects;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    // Calibrate, Immunize and the immunities, Phenomenal Balance, chess, the Necronomicon chain.
    public class PickCardsTests : GameTest
    {
        // One pick round with no title queued: a random card that the player's blacklist allows.
        private static void RandomPick(Player player)
        {
            // The start hook fires before the draw so that any blacklist changes made for the
            // round are in place when DoPick chooses. The end hook fires after, so changes tied to
            // the round can be undone, which the class-card test checks.
            Trigger(GameModeHooks.HookPlayerPickStart);
            Host.Run(CardChoice.instance.DoPick(1, player.playerID, PickerType.Player));
            Trigger(GameModeHooks.HookPlayerPickEnd);
        }

        private static List<CardCategory> Blacklist(Player player)
        {
            // This returns the player's own list and not a copy, so later reads see the changes
            // that hooks and cards make to it.
            return ModdingUtils.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).blacklistedCategories;
        }

        private static bool Has(CardInfo card, string category)
        {
            // Categories are matched by name only.
            return card.categories.Any(c => c.name == category);
        }

        // Reads the stat a Calibrate card resets, after setting it when a value is given.
        private static float Calibrated(Player p, string stat, float? value = null)
        {
            Gun gun = p.data.weaponHandler.gun;
            GunAmmo ammo = gun.GetComponentInChildren<GunAmmo>();
            CharacterStatModifiers s = p.data.stats;
            // With no value given, v stays 0 and is never written, and the call only reads.
            float v = value ?? 0f;
            bool set = value.HasValue;
            switch (stat)
            {
                case "Bullet Spread": if (set) gun.spread = v; return gun.spread;
                case "Size": if (set) s.sizeMultiplier = v; return s.sizeMultiplier;
                // A float of 7 becomes 7 bounces after the cast to int.
                case "Bounces": if (set) gun.reflects = (int)v; return gun.reflects;
                case "Movement Speed": if (set) s.movementSpeed = v; return s.movementSpeed;
                case "Damage": if (set) gun.damage = v; return gun.damage;
                case "Ammo": if (set) ammo.maxAmmo = (int)v; return ammo.maxAmmo;
                case "Bullet Range": if (set) gun.destroyBulletAfter = v; return gun.destroyBulletAfter;
                case "Bullet Speed": if (set) gun.projectileSpeed = v; return gun.projectileSpeed;
                // Reload Speed and Block Cooldown write both the multiplier and the additive field
                // and return their sum. Setting 7 therefore reads back 14, which is why the
                // enemy's expected value doubles for these two rows.
                case "Reload Speed": if (set) { ammo.reloadTimeMultiplier = v; ammo.reloadTimeAdd = v; } return ammo.reloadTimeMultiplier + ammo.reloadTimeAdd;
                case "Block Cooldown": if (set) { p.data.block.cdMultiplier = v; p.data.block.cdAdd = v; } return p.data.block.cdMultiplier + p.data.block.cdAdd;
                case "Bullet Gravity": if (set) gun.gravity = v; return gun.gravity;
                case "Jump Height": if (set) s.jump = v; return s.jump;
                case "HP": if (set) p.data.maxHealth = v; return p.data.maxHealth;
                case "Attack Speed": if (set) gun.attackSpeed = v; return gun.attackSpeed;
                // Every label not listed above, which is "Gravity" in the theory, falls here and
                // uses the player's gravity.
                default: if (set) s.gravity = v; return s.gravity;
            }
        }

        [Theory]
        [InlineData("Bullet Spread", 0f)]
        [InlineData("Size", 1f)]
        [InlineData("Bounces", 0f)]
        [InlineData("Movement Speed", 1f)]
        [InlineData("Damage", 1f)]
        [InlineData("Ammo", 3f)]
        [InlineData("Bullet Range", 0f)]
        [InlineData("Bullet Speed", 1f)]
        [InlineData("Reload Speed", 1f)]
        [InlineData("Block Cooldown", 1f)]
        [InlineData("Bullet Gravity", 1f)]
        [InlineData("Jump Height", 1f)]
        [InlineData("HP", 100f)]
        [InlineData("Attack Speed", 0.3f)]
        [InlineData("Gravity", 1f)]
        public void CalibrateCardsSetTheirStatBackToTheBaseValue(string stat, float baseValue)
        {
            // Both players start from 7 so that a reset on Me can be told apart from a change that
            // also reaches the enemy.
            Calibrated(Me, stat, 7f);
            Calibrated(Enemy, stat, 7f);

            Pick(Me, "Calibrate", "Calibrate: " + stat);

            // The base value is read back through the same summed view. For Reload Speed, a
            // reading of 1 means multiplier + add = 1.
            Assert.Equal(baseValue, Calibrated(Me, stat), 3);
            Assert.Equal(stat == "Reload Speed" || stat == "Block Cooldown" ? 14f : 7f, Calibrated(Enemy, stat), 3);
        }

        // The extra pick (no title queued) is one of the class's cards; the pick after it is not, and the blacklist
        // is back as it was.
        [Theory]
        [InlineData("Calibrate", "ResetCards", "NonResetCards")]
        [InlineData("Immunize", "ImmunityCards", "NonImmunityCards")]
        [InlineData("Phenomenal Balance", "BalanceCard", "NonBalanceCard")]
        public void ClassCardsGiveOneExtraPickAmongTheirCardsOnly(string title, string sub, string non)
        {
            // A fixed seed makes the untitled picks repeatable from run to run.
            Random.InitState(1);
            Pick(Me, title);
            RandomPick(Me);

            // The three cards are the class card, its extra pick, and the one random pick that
            // follows.
            Assert.Equal(3, Me.data.currentCards.Count);
            Assert.True(Has(Me.data.currentCards[1], sub));
            Assert.False(Has(Me.data.currentCards[2], sub));
            // After the extra pick the class's own category is blacklisted once more, while its
            // opposite category is not.
            Assert.Contains(Blacklist(Me), c => c.name == sub);
            Assert.DoesNotContain(Blacklist(Me), c => c.name == non);
        }

        // Whether the player was hit by the thing its immunity card is meant to stop.
        private bool Afflicted(Player p, string title)
        {
            // Health and position are taken first. The cases that only break out of the switch are
            // judged by lost health.
            float health = p.data.health;
            Vector2 position = p.transform.position;
            switch (title)
            {
                case "Immunity: Rooted":
                    // An impulse of 5000 to the right. Any move of more than 1 unit means the
                    // knockback landed.
                    p.data.healthHandler.TakeForce(Vector2.right * 5000f, ForceMode2D.Impulse);
                    Host.Advance(0.1f);
                    return ((Vector2)p.transform.position - position).magnitude > 1f;
                case "Immunity: Unstoppable":
                    p.data.stunHandler.AddStun(1f);
                    Host.Advance(0.1f);
                    return p.data.isStunned;
                case "Immunity: Sonic Riot":
                    p.data.silenceHandler.RPCA_AddSilence(1f);
                    Host.Advance(0.1f);
                    return p.data.isSilenced;
                case "Immunity: Momentum":
                    p.data.stats.RPCA_AddSlow(0.5f);
                    Host.Advance(0.1f);
                    return p.data.stats.slow > 0f;
                case "Immunity: Anti Radar":
                    // The player counts as afflicted when the closest-player search from its own
                    // position finds itself.
                    return PlayerManager.instance.GetClosestPlayer(position, false) == p;
                case "Immunity: Borderline":
                    // The player is moved to x = 100 and judged by lost health afterwards.
                    p.data.playerVel.position = new Vector2(100f, 0f);
                    Host.Advance(0.05f);
                    break;
                case "Immunity: Controlled Fire":
                    // The player is hit with 30 damage from its own gun, with itself as attacker.
                    p.data.healthHandler.CallTakeDamage(Vector2.up * 30f, position, p.data.weaponHandler.gun.gameObject, p);
                    break;
                default:
                    // An explosion spawned by the player itself at its own position. The Safety
                    // Detonator test below shows that the spawner decides whether the holder is
                    // spared.
                    GameObject boom = new GameObject("boom");
                    boom.transform.position = position;
                    boom.AddComponent<SpawnedAttack>().spawner = p;
                    boom.AddComponent<Explosion>();
                    Host.Advance(0.1f);
                    break;
            }
            return p.data.health < health;
        }

        [Theory]
        [InlineData("Immunity: Rooted")]
        [InlineData("Immunity: Unstoppable")]
        [InlineData("Immunity: Sonic Riot")]
        [InlineData("Immunity: Momentum")]
        [InlineData("Immunity: Anti Radar")]
        [InlineData("Immunity: Borderline")]
        [InlineData("Immunity: Controlled Fire")]
        [InlineData("Immunity: Safety Detonator")]
        public void ImmunityCardsSpareTheirHolderWhatStillHitsTheEnemy(string title)
        {
            // Each immunity is Immunize's extra pick; Controlled Fire opens once two immunities are held.
            if (title == "Immunity: Controlled Fire")
            {
                // For Controlled Fire, two immunities are held first, so the third Immunize can
                // offer it.
                Pick(Me, "Immunize", "Immunity: Sonic Riot", "Immunize", "Immunity: Momentum");
            }
            Pick(Me, "Immunize", title);
            Host.Advance(0.1f);

            // The same affliction must miss the holder and hit the enemy, who has no immunity.
            Assert.False(Afflicted(Me, title));
            Assert.True(Afflicted(Enemy, title));
        }

        [Fact]
        public void SafetyDetonatorStillTakesTheEnemysExplosions()
        {
            Pick(Me, "Immunize", "Immunity: Safety Detonator");
            GameObject boom = new GameObject("boom");
            boom.transform.position = Me.transform.position;
            // Here the enemy spawns the explosion, unlike the default case in Afflicted, so the
            // holder still loses health.
            boom.AddComponent<SpawnedAttack>().spawner = Enemy;
            boom.AddComponent<Explosion>();
            Host.Advance(0.1f);

            Assert.True(Me.data.health < 100f);
        }

        // A new game clears Anti Radar's cache; the held card answers for it again.
        [Fact]
        public void AntiRadarHoldsAfterItsCacheIsCleared()
        {
            Pick(Me, "Immunize", "Immunity: Anti Radar");
            // GameStart fires after the pick, so the check below runs on a cleared cache.
            Trigger(GameModeHooks.HookGameStart);

            Assert.False(Afflicted(Me, "Immunity: Anti Radar"));
        }

        // Controlled Fire ("Any Immunity + Any Immunity") is opened by the second immunity card, closed again below two.
        [Fact]
        public void ControlledFireIsOpenedOnlyWhileThePlayerHoldsTwoImmunities()
        {
            Pick(Me, "Immunize", "Immunity: Rooted");
            Assert.Contains(Blacklist(Me), c => c.name == "ImmunityMasterCategory");
            Pick(Me, "Immunize", "Immunity: Safety Detonator");
            Assert.DoesNotContain(Blacklist(Me), c => c.name == "ImmunityMasterCategory");

            // Cards are Immunize, Rooted, Immunize and Safety Detonator, so index 1 removes one of
            // the two immunities. After 0.2 seconds the master category must be blacklisted again.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards[1]);
            Host.Advance(0.2f);
            Assert.Contains(Blacklist(Me), c => c.name == "ImmunityMasterCategory");
        }

        // Immunize cannot be reassigned: when another card is removed it keeps its mono without a new pick, and the
        // mono goes with the last Immunize.
        [Fact]
        public void ImmunizeKeepsItsMonoUntilTheLastImmunizeIsRemoved()
        {
            Pick(Me, "Immunize", "Immunity: Sonic Riot", "Immunize", "Immunity: Rooted");
            Assert.NotNull(Me.GetComponent<ImmunizeMono>());

            // Index 0 is the first Immunize. The count of 3 shows that no new pick replaced it.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards[0]);
            Host.Advance(0.2f);
            Assert.Equal(3, Me.data.currentCards.Count);
            Assert.NotNull(Me.GetComponent<ImmunizeMono>());
            Assert.NotNull(Me.GetComponent<AntiKnockbackMono>());

            // The last Immunize goes. ImmunizeMono must leave with it, while the immunity card's
            // mono stays.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards.First(c => c.cardName == "Immunize"));
            Host.Advance(0.2f);
            Assert.Null(Me.GetComponent<ImmunizeMono>());
            Assert.NotNull(Me.GetComponent<AntiSilenceMono>());
        }

        private static float Stat(Player p, string stat)
        {
            Gun gun = p.data.weaponHandler.gun;
            GunAmmo ammo = gun.GetComponentInChildren<GunAmmo>();
            switch (stat)
            {
                case "damage": return gun.damage;
                case "attackSpeed": return gun.attackSpeed;
                case "health": return p.data.maxHealth;
                case "movementSpeed": return p.data.stats.movementSpeed;
                // Block and reload read only their multiplier, not the additive part.
                case "block": return p.data.block.cdMultiplier;
                case "bounces": return gun.reflects;
                case "projectiles": return gun.numberOfProjectiles;
                case "spread": return gun.spread;
                case "reload": return ammo.reloadTimeMultiplier;
                case "ammo": return ammo.maxAmmo;
                case "jumps": return p.data.stats.numberOfJumps;
                // Any other label, which is "respawns" in the theory, reads the respawn count.
                default: return p.data.stats.respawns;
            }
        }

        /// <summary>
        /// Attack speeds are the 0.3 base times a factor: Queen 0.3 × 0.85 = 0.255, Hitman 0.3 ×
        /// 1.25 = 0.375, and Necronomicon III Haste 0.3 × 0.6 = 0.18. Each check rounds to three
        /// decimals.
        /// </summary>
        [Theory]
        [InlineData("Phenomenal Balance > Balance: Block", "block 0.75, damage 0.9")]
        [InlineData("Phenomenal Balance > Balance: Bullets", "projectiles 2, spread 0.05, damage 0.75")]
        [InlineData("Phenomenal Balance > Balance: Hitman", "damage 1.4, attackSpeed 0.375")]
        [InlineData("Phenomenal Balance > Balance: Mayhem", "bounces 3, damage 0.85")]
        [InlineData("Phenomenal Balance > Balance: Reload", "reload 0.7, ammo 2")]
        [InlineData("Phenomenal Balance > Balance: Speed", "movementSpeed 1.3, health 85")]
        [InlineData("Phenomenal Balance > Balance: Tank", "health 150, movementSpeed 0.85")]
        [InlineData("Chess: Pawn", "health 110, damage 1.1")]
        [InlineData("Chess: Knight", "jumps 1, movementSpeed 1.15")]
        [InlineData("Chess: Rook", "health 140, block 0.85")]
        [InlineData("Chess: Bishop", "bounces 2, damage 1.1")]
        [InlineData("Chess: Queen", "health 130, damage 1.3, movementSpeed 1.15, attackSpeed 0.255")]
        [InlineData("Necronomicon > Necronomicon II: Power", "damage 1.25, respawns 0")]
        [InlineData("Necronomicon > Necronomicon II: Flesh", "health 106.25")]
        [InlineData("Necronomicon > Necronomicon II: Haste", "attackSpeed 0.225")]
        [InlineData("Necronomicon > Necronomicon II: Shadow", "movementSpeed 1.25")]
        [InlineData("Necronomicon > Necronomicon II: Ward", "block 0.75")]
        [InlineData("Necronomicon > Necronomicon II: Flesh > Necronomicon III: Power", "damage 1.4, respawns 1")]
        [InlineData("Necronomicon > Necronomicon II: Power > Necronomicon III: Flesh", "health 119, respawns 1")]
        [InlineData("Necronomicon > Necronomicon II: Power > Necronomicon III: Haste", "attackSpeed 0.18, respawns 1")]
        [InlineData("Necronomicon > Necronomicon II: Power > Necronomicon III: Shadow", "movementSpeed 1.4, respawns 1")]
        [InlineData("Necronomicon > Necronomicon II: Power > Necronomicon III: Ward", "block 0.6, respawns 1")]
        public void StatCardsSetTheirStats(string titles, string stats)
        {
            // The titles in the order a player can take them (" > "): the class card or the stages before.
            Pick(Me, titles.Split(" > "));

            // Pairs are split on ", " and then on a space, and the number is parsed with the
            // invariant culture so that "0.75" reads the same under any locale.
            foreach (string[] pair in stats.Split(", ").Select(s => s.Split(' ')))
            {
                Assert.Equal(float.Parse(pair[1], CultureInfo.InvariantCulture), Stat(Me, pair[0]), 3);
            }
        }

        // Necronomicon opens the second stage for the next pick, which opens the third for the pick after; then the
        // pool is the normal one again.
        [Fact]
        public void NecronomiconOffersTheSecondThenTheThirdStageOnTheNextPicks()
        {
            Pick(Me, "Necronomicon");
            // Each of the three random picks draws with no title queued, so only the blacklist
            // decides which stage can come up.
            RandomPick(Me);
            RandomPick(Me);
            RandomPick(Me);

            List<CardInfo> cards = Me.data.currentCards;
            Assert.True(Has(cards[1], "NecroCard2"));
            Assert.True(Has(cards[2], "NecroCard3"));
            Assert.True(Has(cards[3], "NonNecroCard"));
            Assert.NotNull(Me.GetComponent<NecronomiconMono>());
        }

        // The third stage's demon: once the last respawn is spent, double damage and blocks for three seconds.
        [Fact]
        public void TheThirdStageWakesTheDemonWhenTheLastRespawnIsSpent()
        {
            // The Flesh route gives damage 1.4 and one respawn, which the demon relies on.
            Pick(Me, "Necronomicon", "Necronomicon II: Flesh", "Necronomicon III: Power");
            Trigger(GameModeHooks.HookBattleStart);
            Trigger(GameModeHooks.HookPointStart);
            Host.Advance(0.2f);

            // 1000 damage far exceeds max health, so the single respawn is spent.
            Me.data.healthHandler.CallTakeDamage(Vector2.up * 1000f, Me.transform.position, null, Enemy, true);
            Host.Advance(0.5f);
            Assert.False(Me.data.dead);
            Assert.Equal(0, Me.data.stats.remainingRespawns);
            // The doubled damage is 1.4 × 2 = 2.8, and a sinceBlock under 0.3 shows that a block
            // fired just now.
            Assert.Equal(2.8f, Me.data.weaponHandler.gun.damage, 3);
            Assert.True(Me.data.block.sinceBlock < 0.3f);

            Host.Advance(3f);
            // Three seconds later the buff has ended and damage is back to 1.4.
            Assert.Equal(1.4f, Me.data.weaponHandler.gun.damage, 3);
        }
    }
}
