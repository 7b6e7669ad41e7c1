/*
 * Tests for the stand-alone cards. Each one gives cards by title to the first player of the test's
 * own match, moves time on with the host clock or fires game-mode hooks, and then checks stats,
 * components, positions or health. Take, Held and Hurt wrap the base class's Pick, count cards by
 * name, and deal damage through the health handler with a named attacker. Inside a test the steps
 * run in a set order: a block, hook or wait must happen before the check that depends on it.
 */
using System.Linq;
using DalbeVel.Cards;
using DalbeVel.Effects;
using DalbeVel.MonoBehaviors;
using DalbeVel.MonoBehaviours;
using CardChoiceSpawnUniqueCardPatch.CustomCategories;
using ModdingUtils.Extensions;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    // The IS, DRON and GARRALOR stand-alone cards.
    public class BundleTests : GameTest
    {
        /// <summary>
        /// This is a property, so it is read again on every access and always gives the gun the
        /// weapon handler holds at that moment.
        /// </summary>
        private Gun MyGun => Me.data.weaponHandler.gun;

        // Picks the titles, then lets a few frames run so the cards' components start.
        private void Take(Player player, params string[] titles)
        {
            Pick(player, titles);
            Host.Advance(0.1f);
        }

        /// <summary>
        /// This compares exact card names, so each copy of a card counts once and 0 means the
        /// player holds none.
        /// </summary>
        private int Held(Player player, string title)
        {
            return player.data.currentCards.Count(c => c.cardName == title);
        }

        private void Hurt(Player player, float amount, Player by)
        {
            // The force points down with a size equal to amount, at the player's own position,
            // with no damaging object. Passing the player itself as by turns the hit into
            // self-damage, which the friendly-fire test uses.
            player.data.healthHandler.CallTakeDamage(Vector2.down * amount, player.transform.position, null, by);
        }

        /// <summary>
        /// Each row gives a title, a label for how to read the result, and the value expected after
        /// that one card is taken on base stats. The label "bullets fired" has no case of its own
        /// and falls to the default branch.
        /// </summary>
        [Theory]
        [InlineData("Step Back", "block cooldown", 3f)]
        [InlineData("Gym Boss", "max health", 150f)]
        [InlineData("Take Aim", "bullet speed", 1.5f)]
        [InlineData("Jumper", "jumps", 1f)]
        [InlineData("Speed Demon", "max health", 75f)]
        [InlineData("Spray", "bullets fired", 3f)]
        [InlineData("Tank", "max health", 200f)]
        [InlineData("Small But Tough", "size", 0.690f)]
        [InlineData("One Shot Man", "ammo", 1f)]
        public void AStatCardChangesItsStat(string title, string stat, float expected)
        {
            Take(Me, title);

            float actual;
            // The default branch counts bullets instead of reading a field: it fires one attack
            // and counts the ProjectileHit objects owned by Me, so Spray's 3 means three
            // projectiles from one shot.
            switch (stat)
            {
                case "block cooldown": actual = Me.data.block.Cooldown(); break;
                case "max health": actual = Me.data.maxHealth; break;
                case "bullet speed": actual = MyGun.projectileSpeed; break;
                case "jumps": actual = Me.data.stats.numberOfJumps; break;
                case "size": actual = Me.transform.localScale.x; break;
                case "ammo": actual = MyGun.GetComponentInChildren<GunAmmo>().maxAmmo; break;
                default:
                    MyGun.Attack(0f, true);
                    actual = Object.FindObjectsOfType<ProjectileHit>().Count(b => b.ownPlayer == Me);
                    break;
            }
            // The last argument rounds both values to three decimals before comparing, so 0.690
            // for Small But Tough tolerates float noise in the scale.
            Assert.Equal(expected, actual, 3);
        }

        [Fact]
        public void DrillHandsBulletsGoThroughTheFloor()
        {
            Take(Me, "Drill Hands");
            // Aiming straight down makes the single shot meet the ground at once.
            Me.data.input.aimDirection = Vector3.down;

            MyGun.Attack(0f, true);
            Host.Advance(0.05f);

            // One bullet of Me below the threshold is enough for the check to pass.
            Assert.Contains(Object.FindObjectsOfType<ProjectileHit>(), b => b.ownPlayer == Me && b.transform.position.y < -11f);
        }

        // The pill is swallowed once: cards given back after a removal do not roll it again.
        [Fact]
        public void BlackPillHandsOutABlessingOrACurse()
        {
            Take(Me, "Black Pill", "Tank");
            // The removed card is the Tank taken last.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards.Last());
            Host.Advance(0.1f);

            bool blessed = Held(Me, BlackPillBlessingCard.CardName) == 1;
            bool cursed = Held(Me, BlackPillCurseCard.CardName) == 1;
            // The XOR fails both when neither card is held and when both are.
            Assert.True(blessed ^ cursed);
            // Tank is gone, so max health comes from the pill's outcome alone: 130 when blessed,
            // 75 when cursed.
            Assert.Equal(blessed ? 130f : 75f, Me.data.maxHealth, 3);
        }

        // NothingMono goes at every PointEnd; BattleStart puts it back, and ten minutes after the pick
        // the Nothing becomes Something.
        [Fact]
        public void NothingBecomesSomethingAfterTenMinutesAcrossPoints()
        {
            Take(Me, "Nothing");
            Trigger(GameModeHooks.HookPointEnd);
            Host.Advance(0.1f);
            Assert.Null(Me.GetComponent<NothingMono>());

            Trigger(GameModeHooks.HookBattleStart);
            // The clock is stepped by the manager's full transformation time after BattleStart has
            // restored the mono. The 1.5 seconds that follow give the swap time to happen.
            Engine.Step(NothingTimerManager.TRANSFORMATION_TIME);
            Host.Advance(1.5f);

            Assert.Equal(0, Held(Me, NothingCard.CardName));
            Assert.Equal(1, Held(Me, SomethingCard.CardName));
            // This 150 is Something's own max health, since the Nothing card that was swapped out
            // is no longer held.
            Assert.Equal(150f, Me.data.maxHealth, 3);
        }

        [Fact]
        public void ItBecomesAllTurnsHeldAndNewNothingsIntoAll()
        {
            Take(Me, "Nothing", "It Becomes All");
            Host.Advance(0.5f);
            // A Nothing already held turns into All once It Becomes All is taken.
            Assert.Equal(1, Held(Me, AllCard.CardName));

            Take(Me, "Nothing");
            Host.Advance(0.5f);

            Assert.Equal(0, Held(Me, NothingCard.CardName));
            Assert.Equal(2, Held(Me, AllCard.CardName));
            Assert.Equal(1, Held(Me, ItBecomesAllCard.CardName));
        }

        // A block charges the next shot (twice as fast); where it hits, its shooter appears.
        [Fact]
        public void BulletTeleporterMovesTheShooterToWhereTheChargedShotHits()
        {
            Take(Me, "Bullet Teleporter");
            Me.data.block.TryBlock();
            Host.Advance(0.1f);
            // A base projectile speed of 1, doubled by the block, gives 2.
            Assert.Equal(2f, MyGun.projectileSpeed, 3);

            MyGun.Attack(0f, true);
            Host.Advance(1f);

            Assert.True(Enemy.data.health < Enemy.data.maxHealth);
            // The shooter counts as moved when it ends up within 2 units of the enemy its charged
            // shot hurt.
            Assert.True(Vector3.Distance(Me.transform.position, Enemy.transform.position) < 2f);
        }

        [Fact]
        public void ComeToMePullsTheClosestEnemyTwoSecondsAfterABlock()
        {
            Take(Me, "Come To Me");
            Me.data.block.TryBlock();
            Host.Advance(1.5f);
            // At 1.5 seconds after the block the pull has not happened yet, so the enemy is still
            // more than 10 units away.
            Assert.True(Vector3.Distance(Me.transform.position, Enemy.transform.position) > 10f);

            Host.Advance(1f);

            // By 2.5 seconds the two-second delay has passed and the enemy stands within 1 unit.
            Assert.True(Vector3.Distance(Me.transform.position, Enemy.transform.position) < 1f);
        }

        [Fact]
        public void RandomTeleportMovesTheBlockerOnlyOffCooldown()
        {
            Take(Me, "Random Teleport");
            Vector3 start = Me.transform.position;
            Me.data.block.TryBlock();
            Host.Advance(0.05f);
            Vector3 first = Me.transform.position;
            // The first block, taken off cooldown, must move the player more than 1 unit within
            // 0.05 seconds.
            Assert.True(Vector3.Distance(start, first) > 1f);

            Host.Advance(2f);
            Me.data.block.counter = 100f;
            Vector3 landed = Me.transform.position;
            Me.data.block.TryBlock();

            // The second block must leave the player within half a unit of where it stood.
            Assert.True(Vector3.Distance(landed, Me.transform.position) < 0.5f);
        }

        [Fact]
        public void DestroyerBreaksTheMapWhereItsBulletsBounce()
        {
            // Two copies of Destroyer are taken.
            Take(Me, "Destroyer", "Destroyer");
            Me.data.input.aimDirection = Vector3.down;

            MyGun.Attack(0f, true);
            Host.Advance(0.3f);

            // At least one chunk object must exist 0.3 seconds after the shot.
            Assert.NotEmpty(Object.FindObjectsOfType<DestroyerChunkObject>());
        }

        // At BattleStart a Phoenix holder has one chance in two of an extra life for the point.
        [Fact]
        public void PhoenixSometimesGivesAnExtraLifeForThePoint()
        {
            Take(Me, "Phoenix");
            int lives = 0;
            // The loop runs at most eight points and stops at the first BattleStart that grants a
            // life. With one chance in two per point, all eight fail with a probability of 1/256.
            for (int point = 0; point < 8 && lives == 0; point++)
            {
                Trigger(GameModeHooks.HookPointEnd);
                // Every PointEnd must take the extra life away again.
                Assert.Equal(0, Me.data.stats.remainingRespawns);
                Trigger(GameModeHooks.HookBattleStart);
                lives = Me.data.stats.remainingRespawns;
            }
            Assert.Equal(1, lives);

            // 150 damage exceeds the base 100 health, so only the respawn keeps the player alive,
            // and the respawn is then spent.
            Hurt(Me, 150f, Enemy);

            Assert.False(Me.data.dead);
            Assert.Equal(0, Me.data.stats.remainingRespawns);
        }

        [Fact]
        public void HealMeRegeneratesTwentyASecondWhileHurt()
        {
            Take(Me, "Heal me");
            Hurt(Me, 50f, Enemy);

            Host.Advance(1f);

            // 50 damage leaves 50, and one second at 20 per second brings it near 70. The range
            // allows for frame timing.
            Assert.InRange(Me.data.health, 68f, 72f);
            Host.Advance(2f);
            // 50 + 20 × 3 would be 110, so health is capped at the max of 100, and the regen mono
            // is gone once health is full.
            Assert.Equal(100f, Me.data.health, 3);
            Assert.Null(Me.GetComponent<HealMeRegenMono>());
        }

        // Kamikaze also opens the hidden Phoenix Surge, whose category every player's blacklist holds from GameStart.
        [Fact]
        public void KamikazeExplodesOnDeathAgainstNearbyEnemies()
        {
            CardInfo surge = ModdingUtils.Utils.Cards.instance.HiddenCards.Single(c => c.cardName == "Phoenix Surge");
            // Before Kamikaze, the blacklist set at GameStart keeps the hidden card from the
            // player.
            Assert.False(ModdingUtils.Utils.Cards.instance.PlayerIsAllowedCard(Me, surge));
            Take(Me, "Kamikaze");
            Assert.True(ModdingUtils.Utils.Cards.instance.PlayerIsAllowedCard(Me, surge));
            Assert.Contains(surge, CardChoice.instance.cards);
            // The enemy is placed 6 units to the right, inside the blast.
            Enemy.transform.position = Me.transform.position + new Vector3(6f, 0f, 0f);

            // 150 damage kills Me, and its death explosion must then kill the enemy.
            Hurt(Me, 150f, Enemy);
            Host.Advance(0.1f);

            Assert.True(Me.data.dead);
            Assert.True(Enemy.data.dead);
        }

        [Fact]
        public void ThornShieldReflectsATenthOfTheDamageAfterABlock()
        {
            Take(Me, "Thorn Shield");
            Me.data.block.TryBlock();
            Host.Advance(0.5f);

            Hurt(Me, 50f, Enemy);

            // A tenth of the 50 damage is 5, and it goes back to the attacker: 100 − 5 = 95.
            Assert.Equal(95f, Enemy.data.health, 3);
        }

        [Fact]
        public void VampireCastleBlockRaisesDamageAndHealth()
        {
            Take(Me, "Vampire Castle");
            Me.data.block.TryBlock();
            Host.Advance(0.1f);

            // After the block, damage and max health both read 1.25 times their base values.
            Assert.Equal(1.25f, MyGun.damage, 3);
            Assert.Equal(125f, Me.data.maxHealth, 3);
        }

        [Fact]
        public void FragileStrengthHoldsOnlyAtFullHealth()
        {
            Take(Me, "Fragile Strength");
            Assert.Equal(1.75f, MyGun.damage, 3);

            Hurt(Me, 10f, Enemy);
            Host.Advance(0.1f);

            // Any damage below full health removes the bonus, so damage falls back from 1.75 to
            // the base of 1.
            Assert.Equal(1f, MyGun.damage, 3);
        }

        // Own bullets heal back part of what they deal to their shooter; taking another card away leaves the share as it was.
        [Theory]
        [InlineData("Friendly Bounce", 120f, 0.6f)]
        [InlineData("NARCISSISM", 130f, 0.2f)]
        public void FriendlyFireCardsCutSelfDamage(string title, float maxHealth, float share)
        {
            Take(Me, title, "Tank");
            // Tank is removed again, so maxHealth is the friendly-fire card's alone.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards.Last());
            Host.Advance(0.1f);
            Assert.Equal(maxHealth, Me.data.maxHealth, 3);

            Hurt(Me, 50f, Me);
            Host.Advance(0.1f);

            // The self-hit of 50 costs 50 × share. For example, Friendly Bounce gives 120 − 30 =
            // 90 and NARCISSISM gives 130 − 10 = 120.
            Assert.Equal(maxHealth - 50f * share, Me.data.health, 2);
        }

        [Fact]
        public void UnstableGunRollsItsStatsInTheirRanges()
        {
            Take(Me, "unstable gun");

            // Damage and bullet speed must each come out as exactly 3 or 4, with no value in
            // between.
            Assert.Contains(MyGun.damage, new[] { 3f, 4f });
            Assert.Contains(MyGun.projectileSpeed, new[] { 3f, 4f });
            Assert.InRange(MyGun.GetComponentInChildren<GunAmmo>().maxAmmo, 1, 2);
            // Movement speed does not vary between runs: it is always 0.7.
            Assert.Equal(0.7f, Me.data.stats.movementSpeed, 3);
        }

        // No bounces: five of them. Some bounces: they go, each for +10% damage and bullet speed.
        [Fact]
        public void BounceConverterGivesBouncesOrTradesThem()
        {
            Take(Me, "Bounce Converter");
            // Me starts with no bounces, so the card gives five.
            Assert.Equal(5, MyGun.reflects);

            Take(Enemy, "Destroyer", "Bounce Converter");
            Gun gun = Enemy.data.weaponHandler.gun;
            Assert.Equal(0, gun.reflects);
            // A value of 1.1 on both damage and speed means one bounce was traded, so the test
            // expects Destroyer to have left the enemy with a single bounce.
            Assert.Equal(1.1f, gun.damage, 3);
            Assert.Equal(1.1f, gun.projectileSpeed, 3);
        }
    }
}
