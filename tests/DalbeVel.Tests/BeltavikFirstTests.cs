/*
 * BELTAVIK cards are run in a simulated match. Each test picks cards and usually calls Begin to
 * start a battle and a point. It then drives fire through Shoot, or moves time on with
 * Host.Advance, and checks health, positions, stats, categories and components. Shoot re-aims each
 * 0.02 s engine step and fires whenever the gun is ready. Chance-based cards are pinned with
 * UnityEngine.Random.InitState so each run gives the same outcome. Tough gives a target 100000
 * health so long volleys cannot end it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardChoiceSpawnUniqueCardPatch.CustomCategories;
using DalbeVel.Cards;
using DalbeVel.Effects;
using ModdingUtils.Extensions;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    // BELTAVIK, the first group: Soul Piercer to Rollback.
    public class BeltavikFirstTests : GameTest
    {
        // The picked cards' Start runs, then battle and point start as the game runs them.
        private static void Begin()
        {
            Host.Advance(0.1f);
            Trigger(GameModeHooks.HookBattleStart);
            Trigger(GameModeHooks.HookPointStart);
            GameManager.instance.battleOngoing = true;
        }

        private static void Aim(Player player, Vector3 direction)
        {
            player.data.aimDirection = direction.normalized;
            player.data.input.aimDirection = direction.normalized;
        }

        // The shooter fires at the target (or along a fixed direction) whenever its gun is ready, until done.
        private static void Shoot(Player shooter, Player target, Func<bool> done, float seconds = 4f, Vector3? direction = null)
        {
            // With the default 4 s, the loop runs at most 200 steps of 0.02 s. done is checked
            // before each step, so a condition already met fires nothing.
            for (float t = 0f; t < seconds && !done(); t += 0.02f)
            {
                // The shooter is re-aimed every step at where the target is now, unless a fixed
                // direction was given.
                Aim(shooter, direction ?? target.transform.position - shooter.transform.position);
                Gun gun = shooter.data.weaponHandler.gun;
                // Firing only when IsReady keeps the loop within the gun's own rate and reloads.
                if (gun.IsReady())
                {
                    gun.Attack(0f);
                }
                Engine.Step(0.02f);
            }
        }

        private static void Tough(Player player)
        {
            // A target with 100000 health outlasts every volley these tests fire.
            player.data.maxHealth = 100000f;
            player.data.health = 100000f;
        }

        private static CardInfo Hidden(string title)
        {
            // Single throws unless exactly one hidden card has this title.
            return DalbeVel.hiddenCards.Single(c => c.cardName == title);
        }

        private static CardCategory Category(string name)
        {
            return CustomCardCategories.instance.CardCategory(name);
        }

        private static int MaxAmmo(Player player)
        {
            return player.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>().maxAmmo;
        }

        [Fact]
        public void AmmoDropHandsOutOneOfSevenHiddenAmmoCards()
        {
            // Measured before the pick, so the bonus can be checked against the base value.
            int ammo = MaxAmmo(Me);
            // Seed 5 fixes which ammo card the pick hands out.
            UnityEngine.Random.InitState(5);
            Pick(Me, "Ammo Drop");
            Host.Advance(0.1f);

            CardInfo bonus = Me.data.currentCards.Single(c => c.cardName.StartsWith("Ammo +"));
            // Substring(6) drops the six characters of "Ammo +", so "Ammo +4" gives 4 and maximum
            // ammo must rise by exactly that.
            Assert.Equal(ammo + int.Parse(bonus.cardName.Substring(6)), MaxAmmo(Me));
            Assert.Equal(1.15f, Me.data.weaponHandler.gun.damage, 3);

            // Each roll 1..7 has its card (a roll of 7 once found none).
            for (int n = 1; n <= 7; n++)
            {
                int before = MaxAmmo(Enemy);
                // Each hidden card goes straight to the enemy, so every value from 1 to 7 is
                // checked whatever the roll gave Me.
                ModdingUtils.Utils.Cards.instance.AddCardToPlayer(Enemy, Hidden("Ammo +" + n), false, "", 0f, 0f, true);
                Assert.Equal(before + n, MaxAmmo(Enemy));
            }
        }

        [Fact]
        public void SurpriseGiftAndDuplicateHandOutACard()
        {
            // Seed 1 fixes which card the gift draws.
            UnityEngine.Random.InitState(1);
            Pick(Me, "Surprise Gift");
            Host.Advance(0.1f);
            // Two cards: the gift plus the one card it handed out.
            Assert.Equal(2, Me.data.currentCards.Count);

            Pick(Enemy, "Minigun", "Duplicate");
            Host.Advance(0.1f);
            // Duplicate copies the card taken just before it, so Minigun appears again after
            // Duplicate.
            Assert.Equal(new[] { "Minigun", "Duplicate", "Minigun" }, Enemy.data.currentCards.Select(c => c.cardName));
        }

        // A class's cards come only after the class card, as every random draw of the game's gives them.
        [Fact]
        public void SurpriseGiftHandsOnlyCardsThePlayerMayTake()
        {
            // Twenty gifts under seed 43 give enough random draws to reach class cards.
            UnityEngine.Random.InitState(43);
            for (int i = 0; i < 20; i++)
            {
                Pick(Me, "Surprise Gift");
                Host.Advance(0.1f);
            }
            List<string> held = Me.data.currentCards.Select(c => c.cardName).ToList();
            for (int i = 0; i < held.Count; i++)
            {
                // Class cards are titled "Class: Card", and the part before the colon is the class
                // card's own title.
                string[] parts = held[i].Split(':');
                if (parts.Length > 1 && (parts[0] == "Elastic" || parts[0] == "Blood Pact"))
                {
                    // Take(i) holds only the cards gained earlier. For "Elastic: X" at index 5,
                    // the card "Elastic" must be among indices 0 to 4.
                    Assert.Contains(parts[0], held.Take(i));
                }
            }
        }

        [Fact]
        public void SwapStrikeBlockChargesAFastShotThatSwapsPlaces()
        {
            Pick(Me, "Swap Strike");
            Begin();
            Vector3 mine = Me.transform.position;
            Vector3 theirs = Enemy.transform.position;

            Me.data.block.TryBlock();
            // The block charges the next shot, and one step later projectile speed reads 2.
            Host.Advance(0.02f);
            Assert.Equal(2f, Me.data.weaponHandler.gun.projectileSpeed, 3);
            // Fires until the enemy takes its first damage, that is, until the charged shot lands.
            Shoot(Me, Enemy, () => Enemy.data.health < Enemy.data.maxHealth);

            // The two players trade exact positions.
            Assert.Equal(theirs, Me.transform.position);
            Assert.Equal(mine, Enemy.transform.position);
            Host.Advance(0.1f);
            // 0.1 s after the hit the speed is back to 1, so one shot spends the charge.
            Assert.Equal(1f, Me.data.weaponHandler.gun.projectileSpeed, 3);
        }

        [Fact]
        public void TrafficLightHitDelaysTheEnemysNextBlock()
        {
            Pick(Me, "Traffic Light");
            Begin();
            // Traffic Light leaves the gun 5 rounds.
            Assert.Equal(5, MaxAmmo(Me));
            Shoot(Me, Enemy, () => Enemy.GetComponent<TrafficLightDebuff>() != null);

            // The cooldown is reset so the block starts at once; the debuff is then judged on the
            // cooldown that follows.
            Enemy.data.block.ResetCD(false);
            Enemy.data.block.TryBlock();
            Host.Advance(4.2f);
            // After 4.2 s the counter must still be below the cooldown, which is the delay the hit
            // adds.
            Assert.True(Enemy.data.block.counter < Enemy.data.block.Cooldown(), "block ready after 4.2 s");
        }

        [Fact]
        public void BlazingTrailBurnsAnEnemyInItsFireAndOpensScorch()
        {
            // Scorch starts closed: its category stays blacklisted until Blazing Trail is held.
            Assert.Contains(Category("ScorchCategory"), Me.data.stats.GetAdditionalData().blacklistedCategories);
            Pick(Me, "Blazing Trail");
            Assert.DoesNotContain(Category("ScorchCategory"), Me.data.stats.GetAdditionalData().blacklistedCategories);
            Begin();
            Host.Advance(0.5f);
            // Half a second of play must lay fire within 1 m of the holder; the search is given
            // the holder's player ID.
            Assert.NotNull(TrailFire.FindNearestFire(Me.transform.position, 1f, Me.playerID));

            // The enemy is put 0.3 m away, inside the fire near the holder.
            Enemy.transform.position = Me.transform.position + new Vector3(0.3f, 0f, 0f);
            Host.Advance(2f);
            Assert.NotNull(Enemy.GetComponent<BurnEffect>());
            Assert.True(Enemy.data.health < Enemy.data.maxHealth);
        }

        [Fact]
        public void ScorchBulletsScatterFireWhereTheyHitTheFloor()
        {
            Pick(Me, "Blazing Trail", "Scorch");
            Begin();
            // Scorch gives the gun one bounce.
            Assert.Equal(1, Me.data.weaponHandler.gun.reflects);
            // Aimed steeply down and a little right, so the bullet meets the floor within 0.1 s.
            Aim(Me, new Vector3(0.3f, -1f, 0f));
            Me.data.weaponHandler.gun.Attack(0f);
            Host.Advance(0.1f);
            // Fire must lie within 1 m of (-6, -9), where this shot meets the floor.
            Assert.NotNull(TrailFire.FindNearestFire(new Vector3(-6f, -9f, 0f), 1f, Me.playerID));
        }

        [Fact]
        public void BlazingTrailStacksFollowTheCardsHeldAtBattleStart()
        {
            Pick(Me, "Blazing Trail", "Blazing Trail");
            BlazingTrailEffect effect = Me.GetComponent<BlazingTrailEffect>();
            Assert.Equal(2, effect.stackCount);
            // Set to 7 on purpose: the battle-start hook must recount from the cards held and put
            // it back to 2.
            effect.stackCount = 7;
            Trigger(GameModeHooks.HookBattleStart);
            Assert.Equal(2, effect.stackCount);

            // Dropping one copy leaves one stack, and Scorch stays open while a copy remains.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards[0]);
            Host.Advance(0.1f);
            Assert.Equal(1, Me.GetComponent<BlazingTrailEffect>().stackCount);
            Assert.DoesNotContain(Category("ScorchCategory"), Me.data.stats.GetAdditionalData().blacklistedCategories);
        }

        [Fact]
        public void SoulPiercerBulletsFlyOnThroughThePlayerTheyHit()
        {
            Pick(Me, "Soul Piercer");
            Begin();
            // Firing stops at the first hit, so only one bullet has been fired.
            Shoot(Me, Enemy, () => Enemy.data.health < Enemy.data.maxHealth);
            // 55 is one bullet's damage.
            Assert.Equal(55f, Enemy.data.maxHealth - Enemy.data.health, 1);
            Host.Advance(0.06f);
            // Single also checks that exactly one bullet is in flight.
            ProjectileHit bullet = UnityEngine.Object.FindObjectsOfType<ProjectileHit>().Single();
            // 0.06 s later the bullet is more than 1 m past the enemy and the damage is still 55,
            // so it flew on without a second hit.
            Assert.True(bullet.transform.position.x > Enemy.transform.position.x + 1f);
            Assert.Equal(55f, Enemy.data.maxHealth - Enemy.data.health, 1);
        }

        [Theory]
        [InlineData("Defy Death", 3)]
        [InlineData("Veilborn", 1)]
        public void ATemporaryLifeMayComeAtBattleStartAndGoesAtPointEnd(string title, int copies)
        {
            // Defy Death is checked with three copies, Veilborn with one.
            Pick(Me, Enumerable.Repeat(title, copies).ToArray());
            Host.Advance(0.1f);
            // The life comes by chance, so up to ten seeds are tried until one grants it.
            bool granted = false;
            for (int seed = 0; seed < 10 && !granted; seed++)
            {
                UnityEngine.Random.InitState(seed);
                Trigger(GameModeHooks.HookBattleStart);
                granted = Me.data.stats.respawns == 1;
                if (granted)
                {
                    Assert.Equal(1, Me.data.stats.remainingRespawns);
                    // A 1000-damage hit would be lethal; with the life held, the player must be
                    // alive 0.1 s later.
                    Me.data.healthHandler.CallTakeDamage(Vector2.up * 1000f, Me.transform.position, null, Enemy, true);
                    Host.Advance(0.1f);
                    Assert.False(Me.data.dead);
                }
                // Point end removes the life whether or not it was granted, and Revive readies the
                // player for the next seed.
                Trigger(GameModeHooks.HookPointEnd);
                Assert.Equal(0, Me.data.stats.respawns);
                Me.data.healthHandler.Revive(true);
            }
            // At least one of the ten seeds must grant it.
            Assert.True(granted);
        }

        [Fact]
        public void FadeoutShotsCanBlindTheEnemy()
        {
            Pick(Me, "Fadeout");
            Begin();
            // The seed is set after Begin, so the blind roll starts from a known state.
            UnityEngine.Random.InitState(1);
            Tough(Enemy);
            // Fadeout makes bullets 1.75 times as fast.
            Assert.Equal(1.75f, Me.data.weaponHandler.gun.projectileSpeed, 3);
            // Up to 6 s of fire gives the chance time to land.
            Shoot(Me, Enemy, () => Enemy.GetComponent<FadeoutStatusEffect>() != null, 6f);
            Assert.NotNull(Enemy.GetComponent<FadeoutStatusEffect>());
        }

        [Fact]
        public void ExtendedGuardSometimesHoldsABlockTwiceAsLong()
        {
            Pick(Me, "Extended Guard");
            Begin();
            // Extended Guard gives 115 maximum health and 3 regeneration.
            Assert.Equal(115f, Me.data.maxHealth, 1);
            Assert.Equal(3f, Me.data.healthHandler.regeneration, 2);
            UnityEngine.Random.InitState(1);
            int held = 0;
            for (int i = 0; i < 12; i++)
            {
                // Each of the 12 rounds resets the cooldown, blocks, and checks 0.42 s later
                // whether the block still holds, then waits 0.4 s more.
                Me.data.block.ResetCD(false);
                Me.data.block.TryBlock();
                Host.Advance(0.42f);
                held += Me.data.block.IsBlocking() ? 1 : 0;
                Host.Advance(0.4f);
            }
            // Between 1 and 11 of 12: the long block must come sometimes, but not every time.
            Assert.InRange(held, 1, 11);
        }

        [Fact]
        public void SunStrikeHitsTheMarkedSpotTwoSecondsAfterABlock()
        {
            Pick(Me, "Sun Strike");
            Begin();
            Tough(Enemy);
            // The enemy stands 28 m away, straight along the aim.
            Enemy.transform.position = Me.transform.position + new Vector3(28f, 0f, 0f);
            Aim(Me, Vector3.right);
            Me.data.block.TryBlock();
            Host.Advance(1.8f);
            // 1.8 s after the block, nothing has struck.
            Assert.Equal(Enemy.data.maxHealth, Enemy.data.health);
            Host.Advance(0.4f);
            // By 2.2 s the strike has hit the enemy for 165, and the holder is untouched.
            Assert.Equal(Enemy.data.maxHealth - 165f, Enemy.data.health, 1);
            Assert.Equal(Me.data.maxHealth, Me.data.health);
        }

        [Fact]
        public void LifeBetHitsHealOrHurtTheShooterButNeverKill()
        {
            Pick(Me, "Life Bet");
            Begin();
            Tough(Enemy);
            UnityEngine.Random.InitState(1);
            // Starting at 5 health, a hurting hit would kill unless the card keeps the shooter at
            // 1 or more.
            Me.data.health = 5f;
            float last = 5f;
            bool healed = false;
            bool hurt = false;
            // The condition runs each step: it records any rise and any fall in health, asserts
            // the shooter is alive with at least 1, and stops once both have been seen.
            Shoot(Me, Enemy, () =>
            {
                healed |= Me.data.health > last;
                hurt |= Me.data.health < last;
                last = Me.data.health;
                Assert.True(Me.data.health >= 1f && !Me.data.dead);
                return healed && hurt;
            }, 6f);
            Assert.True(healed && hurt, $"healed {healed}, hurt {hurt}");
            // Life Bet sets the gun's damage to 1.5.
            Assert.Equal(1.5f, Me.data.weaponHandler.gun.damage, 3);
        }

        // Soul Piercer slows in a prefix of its own, Skadi in a late postfix: the source is known around both.
        [Theory]
        [InlineData("", 0.5f)]
        [InlineData("Soul Piercer", 0.5f)]
        [InlineData("Skadi", 0f)]
        public void HexReboundSendsAnEnemysBulletSlowBack(string enemyCard, float gunSlow)
        {
            Pick(Me, "Hex Rebound");
            // Splitting on commas with empty entries removed turns "" into no titles, so the first
            // row picks nothing for the enemy.
            Pick(Enemy, enemyCard.Split(',', StringSplitOptions.RemoveEmptyEntries));
            Begin();
            Tough(Me);
            UnityEngine.Random.InitState(2);
            // The enemy's gun slows by 0.5, except in the Skadi row, where it is 0 and the slow
            // must come from Skadi.
            Enemy.data.weaponHandler.gun.slow = gunSlow;
            float enemySlow = 0f;
            float mySlow = 0f;
            // The highest slow each player shows is kept, and firing stops once the enemy is
            // slowed.
            Shoot(Enemy, Me, () =>
            {
                enemySlow = Mathf.Max(enemySlow, Enemy.data.stats.slowSlow);
                mySlow = Mathf.Max(mySlow, Me.data.stats.slowSlow);
                return enemySlow > 0f;
            });
            // The slow must land on the enemy above 0.4, while the holder is never slowed.
            Assert.True(enemySlow > 0.4f, "enemy slow " + enemySlow);
            Assert.Equal(0f, mySlow);
        }

        [Fact]
        public void HexReboundSendsStunAndSilenceBackOnlyToAnEnemySource()
        {
            Pick(Me, "Hex Rebound");
            Begin();
            // Begin opens a source context naming the enemy; stun and silence applied inside it
            // must land on the enemy instead.
            global::DalbeVel.Patches.HexReboundSourceContext.Begin(Enemy);
            Me.data.stunHandler.AddStun(1f);
            Me.data.silenceHandler.RPCA_AddSilence(1f);
            global::DalbeVel.Patches.HexReboundSourceContext.End();
            Assert.False(Me.data.isStunned || Me.data.isSilenced);
            Assert.True(Enemy.data.isStunned && Enemy.data.isSilenced);

            // With no source open, or the holder's own, it stays.
            Me.data.stunHandler.AddStun(1f);
            global::DalbeVel.Patches.HexReboundSourceContext.Begin(Me);
            Me.data.silenceHandler.RPCA_AddSilence(1f);
            global::DalbeVel.Patches.HexReboundSourceContext.End();
            Assert.True(Me.data.isStunned && Me.data.isSilenced);
        }

        [Fact]
        public void SkadiShotsCanFrostbiteTheEnemy()
        {
            Pick(Me, "Skadi");
            Begin();
            Tough(Enemy);
            // Seed 2 with up to 6 s of fire lets the frostbite roll land.
            UnityEngine.Random.InitState(2);
            float speed = Enemy.data.weaponHandler.gun.attackSpeed;
            Shoot(Me, Enemy, () => Enemy.GetComponent<SkadiRegenBlockEffect>() != null, 6f);
            Assert.NotNull(Enemy.GetComponent<SkadiRegenBlockEffect>());
            // The frostbitten enemy's attack speed value rises.
            Assert.True(Enemy.data.weaponHandler.gun.attackSpeed > speed);
        }

        [Fact]
        public void SidePortalWrapsThePlayerAcrossTheScreenBorder()
        {
            Pick(Me, "Side Portal");
            Begin();
            // Side Portal gives 135 maximum health.
            Assert.Equal(135f, Me.data.maxHealth, 1);
            // x = 36 lies past the border; two steps later the player must be below x = -30, on
            // the other side.
            Me.transform.position = new Vector3(36f, -5f, 0f);
            Host.Advance(0.04f);
            Assert.True(Me.transform.position.x < -30f, "x " + Me.transform.position.x);
        }

        [Fact]
        public void LastChanceBulletTurnsBackOnAnEnemyItMissed()
        {
            Pick(Me, "Last Chance");
            Begin();
            // Aimed 2.5 m above the enemy so the first pass misses; the bullet must turn back and
            // hit within 1.5 s.
            Vector3 aim = Enemy.transform.position + new Vector3(0f, 2.5f, 0f) - Me.transform.position;
            Shoot(Me, Enemy, () => Enemy.data.health < Enemy.data.maxHealth, 1.5f, aim);
            Assert.True(Enemy.data.health < Enemy.data.maxHealth);
        }

        [Fact]
        public void PhoenixSurgeLifeRevivesWithAnExplosion()
        {
            Pick(Me, "Kamikaze", "Phoenix Surge");
            Begin();
            // The pair of cards leaves one life.
            Assert.Equal(1, Me.data.stats.respawns);
            Enemy.transform.position = Me.transform.position + new Vector3(5f, 0f, 0f);

            // The lethal hit spends the life, and the revival explodes with the enemy 5 m away.
            Me.data.healthHandler.CallTakeDamage(Vector2.up * 1000f, Me.transform.position, null, Enemy, true);
            Host.Advance(1f);
            Assert.False(Me.data.dead);
            // The enemy must be dead or down by at least 200.
            Assert.True(Enemy.data.dead || Enemy.data.health <= Enemy.data.maxHealth - 200f, "enemy health " + Enemy.data.health);

            Trigger(GameModeHooks.HookPointEnd);
            Assert.Equal(0, Me.data.stats.respawns);
        }

        [Fact]
        public void BacktrackBlockReturnsToThreeSecondsAgoAndOpensRollback()
        {
            // Rollback starts closed until Backtrack is held.
            Assert.Contains(Category("RollbackCategory"), Me.data.stats.GetAdditionalData().blacklistedCategories);
            Pick(Me, "Backtrack");
            Assert.DoesNotContain(Category("RollbackCategory"), Me.data.stats.GetAdditionalData().blacklistedCategories);
            Begin();
            Vector3 start = Me.transform.position;
            // 200 steps of 0.02 s move the player 0.05 m each, 10 m in 4 s. Three seconds before
            // the end, 150 steps back, it stood at start.x + 2.5, inside the asserted range of 2
            // to 3.
            for (int i = 1; i <= 200; i++)
            {
                Me.transform.position = start + new Vector3(i * 0.05f, 0f, 0f);
                Engine.Step(0.02f);
            }
            Me.data.block.TryBlock();
            Host.Advance(0.5f);
            Assert.InRange(Me.transform.position.x, start.x + 2f, start.x + 3f);

            // Dropping the only Backtrack removes its component and closes Rollback again.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards[0]);
            Host.Advance(0.1f);
            Assert.Null(Me.GetComponent<BacktrackMono>());
            Assert.Contains(Category("RollbackCategory"), Me.data.stats.GetAdditionalData().blacklistedCategories);
        }

        [Fact]
        public void RollbackBlockRestoresTheHealthOfThreeSecondsAgo()
        {
            Pick(Me, "Backtrack", "Rollback");
            Begin();
            Host.Advance(1f);
            // Health drops to 30 half a second before the block, and the block must bring back the
            // full health held before the drop.
            Me.data.health = 30f;
            Host.Advance(0.5f);
            Me.data.block.TryBlock();
            Host.Advance(0.5f);
            Assert.Equal(Me.data.maxHealth, Me.data.health, 1);
        }
    }
}
