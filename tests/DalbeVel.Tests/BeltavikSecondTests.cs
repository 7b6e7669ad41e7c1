/*
 * Plays each card of this group in a host-driven game and checks its effect through stats, health
 * and the components it spawns after simulated time passes. Battle clears Finisher's shared
 * stacks, picks the cards for Me, fires the battle-start and point-start hooks and runs one frame.
 * Shoot aims and fires one bullet, then lets it fly. Most expected health values start from a
 * plain bullet's 55 damage against 100 health, so a card's factor shows as a change from the 45
 * that would be left.
 */
using System.Linq;
using DalbeVel.Cards;
using DalbeVel.Effects;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    // The BELTAVIK cards of the second group, each picked by title and played.
    public class BeltavikSecondTests : GameTest
    {
        // Picks the titles for Me, then the battle, a point start and a frame (the new components start).
        // Finisher counts its stacks by player id until GameEnd, which the tests' games never reach.
        private void Battle(params string[] titles)
        {
            // Runs before Pick so that new Finisher cards start from zero, not from stacks an
            // earlier test left under the same player id.
            FinisherEffect.ClearAllStacks();
            Pick(Me, titles);
            // The hooks fire in game order, battle start then point start, so effects that set up
            // on either hook are ready before any shot.
            Trigger(GameModeHooks.HookBattleStart);
            Trigger(GameModeHooks.HookPointStart);
            Host.Advance(0.02f);
        }

        // One bullet from one player at a point (the target stands still, no block), and the frames it flies.
        private static void Shoot(Player from, Vector3 at, float seconds = 0.4f)
        {
            // The aim is the unit vector from the shooter to the point. Both aim fields are set so
            // that the shot goes the same way whichever one is read.
            Vector3 aim = (at - from.transform.position).normalized;
            from.data.aimDirection = aim;
            from.data.input.aimDirection = aim;
            // Attack must report a shot. A shot refused for cooldown or ammo then fails here, not
            // later as a puzzling health value.
            Assert.True(from.data.weaponHandler.gun.Attack(0f, true, 1f, 1f, false));
            // A zero duration fires without advancing, which lets a caller step the frames itself.
            Host.Advance(seconds);
        }

        private static void Shoot(Player from, Player at, float seconds = 0.4f)
        {
            // Aims at the target's position at call time, so moving the target first changes where
            // the bullet goes.
            Shoot(from, at.transform.position, seconds);
        }

        [Fact]
        public void BerserkerTradesThirtyPercentHealthForHalfAgainTheDamage()
        {
            Battle("Berserker");
            // 70 is the base 100 less 30%.
            Assert.Equal(70f, Me.data.maxHealth, 3);

            Shoot(Me, Enemy);
            // 82.5 is the plain 55 times 1.5, which leaves the enemy at 17.5.
            Assert.Equal(100f - 82.5f, Enemy.data.health, 3);
        }

        [Fact]
        public void FalloffForceAddsABulletAndSlowsFallingBullets()
        {
            Battle("Falloff Force");
            Gun gun = Me.data.weaponHandler.gun;
            // One extra projectile over the single default, and eight rounds.
            Assert.Equal(2, gun.numberOfProjectiles);
            Assert.Equal(8, gun.GetComponentInChildren<GunAmmo>().maxAmmo);

            // A steep upward aim with only 0.12 s of flight keeps both bullets in the air for the
            // velocity check.
            Shoot(Me, Me.transform.position + new Vector3(1f, 20f, 0f), 0.12f); // up high, then falling
            // Bullets are found through their FalloffForceMono and the MoveTransform above it.
            // Objects without a mover are dropped, so the count must match the two projectiles.
            MoveTransform[] bullets = Object.FindObjectsOfType<FalloffForceMono>()
                .Select(f => f.GetComponentInParent<MoveTransform>()).Where(m => m != null).ToArray();
            Assert.Equal(2, bullets.Length);
            foreach (MoveTransform bullet in bullets)
            {
                // Forcing a fast fall of 60 units a second makes the slowing measurable: after 0.3
                // s each bullet must be below 30, under half that speed.
                bullet.velocity = new Vector3(0f, -60f, 0f);
            }
            Host.Advance(0.3f);
            Assert.All(bullets, b => Assert.True(b.velocity.magnitude < 30f, b.velocity.ToString()));
        }

        [Fact]
        public void OrionStarsBulletsStopInTheAirAndDashAtAnEnemyThatComesNear()
        {
            Battle("Orion Stars");
            // Placed 30 units out, the enemy is too far for the star to react while it settles.
            Enemy.transform.position = new Vector3(30f, -8.5f, 0f);

            Shoot(Me, Me.transform.position + new Vector3(10f, 3f, 0f), 0.6f);
            OrionStarsBulletMono star = Object.FindObjectsOfType<OrionStarsBulletMono>().Single();
            Assert.NotNull(star.GetComponent<OrionStarsNoPlayerBounce>());
            // After 0.6 s the bullet must have all but stopped, and the enemy must still be
            // untouched at 100.
            Assert.True(star.GetComponent<MoveTransform>().velocity.magnitude < 1f);
            Assert.Equal(100f, Enemy.data.health);

            // Moving the enemy 4 units beside the stopped star brings it near. One 55 hit within
            // 0.8 s leaves 45.
            Enemy.transform.position = star.transform.position + new Vector3(4f, 0f, 0f);
            Host.Advance(0.8f);
            Assert.Equal(45f, Enemy.data.health, 3);
        }

        // The stats loot changes: move speed, damage, attack speed, bullet speed, ammo.
        private static string LootStats(Player player)
        {
            Gun gun = player.data.weaponHandler.gun;
            // Joining the five values into one string lets a single comparison catch a change in
            // any of them. An equal string means all five are back.
            return $"{player.data.stats.movementSpeed} {gun.damage} {gun.attackSpeed} {gun.projectileSpeed} {gun.GetComponentInChildren<GunAmmo>().maxAmmo}";
        }

        // Each battle start drops a loot at once: its owner gets a 10s boost, an enemy who takes it a 3s debuff.
        [Fact]
        public void LootRunnerLootBoostsItsOwnerAndDebuffsAnEnemyWhoTakesIt()
        {
            Battle("Loot Runner");
            string plain = LootStats(Me);
            // Single requires exactly one pickup, and it must belong to Me.
            LootRunnerPickup pickup = Object.FindObjectsOfType<LootRunnerPickup>().Single();
            Assert.Equal(Me.playerID, pickup.OwnerPlayerId);
            Me.transform.position = pickup.transform.position;
            Host.Advance(0.1f);
            // Unity's overloaded == reports a destroyed object as null, which is how the pickup is
            // seen as taken.
            Assert.True(pickup == null);
            Assert.NotEqual(plain, LootStats(Me));

            // A second battle start must drop a new pickup. Single also shows the first one is
            // gone.
            Trigger(GameModeHooks.HookBattleStart);
            pickup = Object.FindObjectsOfType<LootRunnerPickup>().Single();
            Enemy.transform.position = pickup.transform.position;
            Host.Advance(0.1f);
            Assert.NotEqual(plain, LootStats(Enemy));
            // The enemy's 3 s debuff is over by now. Me was boosted only about 3.1 s ago, well
            // inside its 10 s boost, so Me still differs.
            Host.Advance(3f);
            Assert.Equal(plain, LootStats(Enemy));
            Assert.NotEqual(plain, LootStats(Me));
        }

        [Fact]
        public void RicochetPowerBulletsBounceAndHitHarderAfterABounce()
        {
            Battle("Ricochet Power");
            Gun gun = Me.data.weaponHandler.gun;
            // Two reflects, and bullet speed raised to 1.5.
            Assert.Equal(2, gun.reflects);
            Assert.Equal(1.5f, gun.projectileSpeed, 3);

            // Off the floor half way, up into the enemy.
            Shoot(Me, new Vector3(0f, -9f, 0f), 0.6f);
            // 55 × 1.4 = 77 damage after the bounce, leaving 23.
            Assert.Equal(100f - 55f * 1.4f, Enemy.data.health, 3);
        }

        [Fact]
        public void ExecutionerBulletsSometimesKillOutright()
        {
            Battle("Executioner");
            Assert.Equal(2, Me.data.weaponHandler.gun.numberOfProjectiles);
            Me.GetComponent<ExecutionerMono>().stackCount = 25; // the 50% cap: 2% a card, +2% a copy
            // Revive is called before each shot, so damage never builds up. A death can then only
            // come from an outright kill.
            Enemy.data.maxHealth = 1000f; // out of reach of two plain bullets

            // Up to ten shots, stopping at the first kill.
            for (int shot = 0; shot < 10 && !Enemy.data.dead; shot++)
            {
                Enemy.data.healthHandler.Revive(true);
                Shoot(Me, Enemy);
            }
            Assert.True(Enemy.data.dead);
        }

        [Fact]
        public void ReaperStealsFifteenPercentOfTheEnemysHealthAsMaxHealthUntilThePointEnds()
        {
            Battle("Reaper");

            Shoot(Me, Enemy);
            // 115 is the base 100 plus 15% of the enemy's 100.
            Assert.Equal(115f, Me.data.maxHealth, 3);
            // The enemy loses the 15 taken plus the 55 bullet, leaving 30.
            Assert.Equal(100f - 15f - 55f, Enemy.data.health, 3);

            Trigger(GameModeHooks.HookPointEnd);
            // Ending the point takes the stolen 15 back off.
            Assert.Equal(100f, Me.data.maxHealth, 3);
        }

        [Fact]
        public void HydraBreathPoisonsAnEnemyOnceInTwoSecondsAndAgainAfterThePoint()
        {
            Battle("Hydra Breath");

            Shoot(Me, Enemy);
            // The bullet's 55 plus 27.5 of poison (half a bullet) leaves 17.5.
            Assert.Equal(100f - 55f - 27.5f, Enemy.data.health, 3);

            Enemy.data.healthHandler.Revive(true);
            Shoot(Me, Enemy);
            // A second hit within two seconds deals the bullet alone, with no poison.
            Assert.Equal(45f, Enemy.data.health, 3);

            Trigger(GameModeHooks.HookPointEnd);
            Enemy.data.healthHandler.Revive(true);
            Shoot(Me, Enemy);
            // After the point ends the poison is ready again, so the first result repeats.
            Assert.Equal(100f - 55f - 27.5f, Enemy.data.health, 3);
        }

        [Fact]
        public void ScorpionBlockHooksTheEnemyToItsSideAndStunsIt()
        {
            Battle("Scorpion");
            // The card raises max health to 130.
            Assert.Equal(130f, Me.data.maxHealth, 3);

            Me.data.block.TryBlock();
            Host.Advance(0.5f);
            // Half a second after the block, the enemy must be within 2 units of Me and stunned.
            Assert.True(Vector3.Distance(Me.transform.position, Enemy.transform.position) < 2f);
            Assert.True(Enemy.data.isStunned);
        }

        // Three copies: three splits a bounce; splits live two seconds and never bounce, six at most at once.
        [Fact]
        public void BounceSplitBouncesSpawnSplitsThatDoNotBounceUpToSixAtOnce()
        {
            Battle("Bounce Split", "Bounce Split", "Bounce Split");
            // Fifteen reflects from three copies.
            Assert.Equal(15, Me.data.weaponHandler.gun.reflects);

            int most = 0;
            BounceSplitNoBounceCopy first = null;
            // Four shots, each followed by 15 frames of 0.02 s, so 0.3 s a shot and 1.2 s in all.
            // Every frame records the largest number of copies alive and checks that none can
            // reflect.
            for (int shot = 0; shot < 4; shot++)
            {
                Shoot(Me, Me.transform.position + new Vector3(1f, 2f, 0f), 0f);
                for (int i = 0; i < 15; i++)
                {
                    Host.Advance(0.02f);
                    BounceSplitNoBounceCopy[] copies = Object.FindObjectsOfType<BounceSplitNoBounceCopy>();
                    most = Mathf.Max(most, copies.Length);
                    // Keeps the earliest copy seen. It exists by 0.3 s at the latest.
                    first = first ?? copies.FirstOrDefault();
                    Assert.All(copies, c => Assert.Equal(0, c.GetComponent<RayHitReflect>().reflects));
                }
            }
            // Across all four shots, the most copies alive at once must equal the cap.
            Assert.Equal(BounceSplitCard.MAX_ACTIVE_SPLIT_COPIES, most);
            Host.Advance(1f);
            // About 2.2 s have passed since the first copy could appear, past its two-second life,
            // so it must be destroyed.
            Assert.True(first == null);
        }

        [Fact]
        public void VengefulSparkFiresAThirtyPercentCopyBackAtTheAttacker()
        {
            Battle("Vengeful Spark");

            // The enemy shoots Me. The 0.8 s lets the returned copy fly back, and 30% of 55 is
            // 16.5, leaving the enemy at 83.5.
            Shoot(Enemy, Me, 0.8f);
            Assert.Equal(100f - 55f * 0.3f, Enemy.data.health, 3);
        }

        [Fact]
        public void FinisherBuffsWhileAnEnemyIsBelowHalfHealth()
        {
            Battle("Finisher");
            Gun gun = Me.data.weaponHandler.gun;

            // Health is set directly, without a hit. Forty is below half of 100, and 0.3 s passes
            // for the buff to follow.
            Enemy.data.health = 40f;
            Host.Advance(0.3f);
            // Damage and bullet speed are both doubled from 1.
            Assert.Equal(2f, gun.damage, 3);
            Assert.Equal(2f, gun.projectileSpeed, 3);

            Enemy.data.health = 100f;
            Host.Advance(0.3f);
            // Back at full health the damage must drop to 1 again.
            Assert.Equal(1f, gun.damage, 3);
        }

        [Fact]
        public void EarthspearsHardLandingsSpikeNearEnemiesInEveryPoint()
        {
            Battle("Earthspears");
            // The card raises max health to 130.
            Assert.Equal(130f, Me.data.maxHealth, 3);

            // Two points in a row show that the landing effect still works after a point end and a
            // new start.
            for (int point = 0; point < 2; point++)
            {
                Trigger(GameModeHooks.HookBattleStart);
                Enemy.data.healthHandler.Revive(true);
                Enemy.transform.position = new Vector3(1f, -8.5f, 0f);
                // Me is dropped from 8 units up next to the enemy. After 1.6 s it must have
                // landed, and a spike must have cost the enemy more than 10 health.
                Me.transform.position = new Vector3(0f, 8f, 0f);
                Host.Advance(1.6f);
                Assert.True(Me.data.isGrounded);
                Assert.True(Enemy.data.health < 90f, $"point {point + 1}: {Enemy.data.health}");
                Trigger(GameModeHooks.HookPointEnd);
                Trigger(GameModeHooks.HookPointStart);
            }
        }

        /// <summary>
        /// Counts TryDodge calls through the Harmony postfix. The counter is static because the
        /// patch outlives any one test instance.
        /// </summary>
        private static int dodgeRolls;
        private static bool rollsCounted;

        private static void CountRoll()
        {
            dodgeRolls++;
        }

        // 60% with four copies; one roll a bullet: a dodged bullet flies on through, it does not roll again.
        [Fact]
        public void DancerDodgesSomeBulletsWhichThenFlyThrough()
        {
            // xUnit makes a new class instance for each test. The static flag keeps the patch from
            // being applied twice in one process.
            if (!rollsCounted)
            {
                new HarmonyLib.Harmony("tests.beltavik.dancer").Patch(HarmonyLib.AccessTools.Method(typeof(DancerMono), "TryDodge"),
                    postfix: new HarmonyLib.HarmonyMethod(typeof(BeltavikSecondTests), nameof(CountRoll)));
                rollsCounted = true;
            }
            Battle("Dancer", "Dancer", "Dancer", "Dancer");
            // Four copies give a dodge chance of 0.6.
            Assert.Equal(0.6f, Me.GetComponent<DancerMono>().GetDodgeChance(), 3);
            // Seeding Unity's random number generator makes the dodge rolls repeat from run to
            // run.
            Random.InitState(5);
            // Reset after Battle, so only the ten shots below are counted.
            dodgeRolls = 0;

            int hits = 0;
            for (int shot = 0; shot < 10; shot++)
            {
                Me.data.healthHandler.Revive(true);
                Shoot(Enemy, Me, 0.2f);
                if (Me.data.health < 100f)
                {
                    hits++;
                }
            }
            // Ten rolls for ten bullets means each bullet rolls once, and a dodged bullet is not
            // rolled again.
            Assert.Equal(10, dodgeRolls);
            // With a 60% chance, between 1 and 9 hits shows that both outcomes occur.
            Assert.InRange(hits, 1, 9);
        }

        [Fact]
        public void AegisBlockShieldsForTwoSecondsOnceInFifteen()
        {
            Battle("Aegis");
            // The card lowers max health to 90.
            Assert.Equal(90f, Me.data.maxHealth, 3);

            Me.data.block.TryBlock();
            // The shot is fired 1.2 s after the block and lands within the two-second shield, so
            // health stays at 90.
            Host.Advance(1.2f);
            Shoot(Enemy, Me);
            Assert.Equal(90f, Me.data.health, 3);

            // About 4.6 s after the first block, the block is ready again but the shield is still
            // inside its 15 s wait.
            Host.Advance(3f);
            Me.data.block.TryBlock(); // the block is ready again, the shield is not
            Host.Advance(1.2f);
            Shoot(Enemy, Me);
            // The full 55 lands this time: 90 − 55 = 35.
            Assert.Equal(35f, Me.data.health, 3);
        }

        [Fact]
        public void BombermanBlockDropsAMineThatArmsAndBlowsUpAnEnemyNearIt()
        {
            Battle("Bomberman");

            Me.data.block.TryBlock();
            // The block must have dropped exactly one mine.
            BombermanMine mine = Object.FindObjectsOfType<BombermanMine>().Single();
            Me.transform.position += new Vector3(5f, 0f, 0f); // off the mine, which would go off under its owner
            // 2.1 s gives the mine time to arm. The enemy is then put 1 unit from it.
            Host.Advance(2.1f);
            Enemy.transform.position = mine.transform.position + Vector3.right;
            Host.Advance(0.1f);
            // The blast deals 82.5, leaving 17.5, and the mine is destroyed.
            Assert.Equal(100f - 82.5f, Enemy.data.health, 3);
            Assert.True(mine == null);
        }

        [Fact]
        public void KineticArmorStoresAQuarterOfTheDamageTakenForTheNextHitUntilThePointEnds()
        {
            Battle("Kinetic Armor");

            Shoot(Enemy, Me);
            // Me takes 55, and a quarter of it, 13.75, is stored.
            Assert.Equal(45f, Me.data.health, 3);
            Shoot(Me, Enemy);
            // Me's next hit deals 55 + 13.75, leaving the enemy at 31.25.
            Assert.Equal(100f - 55f - 55f * 0.25f, Enemy.data.health, 3);

            Enemy.data.healthHandler.Revive(true);
            Shoot(Me, Enemy);
            // The stored charge is spent by one hit, so the next hit is plain.
            Assert.Equal(45f, Enemy.data.health, 3);

            Me.data.healthHandler.Revive(true); // a revive clears the charge too
            Shoot(Enemy, Me); // charged again, and the point ends
            Trigger(GameModeHooks.HookPointEnd);
            Enemy.data.healthHandler.Revive(true);
            Shoot(Me, Enemy);
            // The point end cleared the charge, so this hit is plain too.
            Assert.Equal(45f, Enemy.data.health, 3);
        }

        // A card taken away: every card is taken off and given back (reassigned). Bounce Split keeps its bullet speed,
        // Earthspears its other stack, and Finisher's buff goes with the last Finisher.
        [Fact]
        public void CardsGivenBackAfterARemovalKeepTheirEffectsAndARemovedFinisherTakesItsBuff()
        {
            Battle("Bounce Split", "Finisher", "Earthspears", "Earthspears");
            Gun gun = Me.data.weaponHandler.gun;
            Enemy.data.health = 40f;
            Host.Advance(0.3f);
            // 3 is Bounce Split's 1.5 doubled by Finisher, whose buff holds because the enemy is
            // at 40.
            Assert.Equal(3f, gun.projectileSpeed, 3);

            // Removes the last card picked, one Earthspears. The rest are then taken off and given
            // back.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards.Last());
            Host.Advance(0.3f);
            // One Earthspears stack is left, and the other cards' values are unchanged.
            Assert.Equal(1, Me.GetComponent<EarthspearsEffect>().stackCount);
            Assert.Equal(3f, gun.projectileSpeed, 3);
            // projectielSimulatonSpeed is the gun field's name as it stands.
            Assert.Equal(0.5f, gun.projectielSimulatonSpeed, 3);
            Assert.Equal(2f, gun.damage, 3);

            // Removing the only Finisher takes its doubling away: damage is back to 1 and bullet
            // speed back to 1.5.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards.Single(c => c.cardName == "Finisher"));
            Host.Advance(0.3f);
            Assert.Equal(1f, gun.damage, 3);
            Assert.Equal(1.5f, gun.projectileSpeed, 3);
        }
    }
}
