/*
 * Tests for two card classes, driven through a simulated game host. Most tests call Battle first,
 * which waits out hits left over from the previous test, picks cards for Me, fires the
 * battle-start hook and lets time run. They then fire with Shoot between Me and Enemy, advance
 * simulated time, and read values through Stat, the player's health or a card's mono component.
 * The expected numbers assume one unboosted hit deals 55 damage.
 */
using System.Linq;
using DalbeVel.Cards;
using DalbeVel.Effects;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    public class BloodPactElasticTests : GameTest
    {
        // One bullet from one player at another (the other stands still, no block), and the frames until it lands.
        private static void Shoot(Player from, Player at, float seconds = 0.3f)
        {
            // Normalised direction from shooter to target. It goes into both aim fields, so the
            // shot heads at the target whichever of them the gun reads.
            Vector3 aim = (at.transform.position - from.transform.position).normalized;
            from.data.aimDirection = aim;
            from.data.input.aimDirection = aim;
            // Asserting the return value makes a refused shot fail here, rather than surface later
            // as a wrong health or stat value.
            Assert.True(from.data.weaponHandler.gun.Attack(0f, true, 1f, 1f, false));
            // The default 0.3 s covers the bullet's flight. Passing 0 returns right after firing
            // and leaves the wait to the caller, as the Pain Fuel test does.
            Host.Advance(seconds);
        }

        private void Battle(params string[] titles)
        {
            Host.Advance(0.6f); // the last test's delayed hits land before this one starts
            Pick(Me, titles);
            // Time passes between picking and battle start, and again afterwards, so the
            // assertions read values once the hook has run.
            Host.Advance(0.1f);
            Trigger(GameModeHooks.HookBattleStart);
            Host.Advance(0.1f);
        }

        private static float Stat(Player player, string stat)
        {
            // Reload and block are read through ReloadTime() and Cooldown(), which are computed
            // values, not raw fields.
            Gun gun = player.data.weaponHandler.gun;
            switch (stat)
            {
                case "damage": return gun.damage;
                case "attackSpeed": return gun.attackSpeed;
                case "movementSpeed": return player.data.stats.movementSpeed;
                case "projectileSpeed": return gun.projectileSpeed;
                case "reload": return gun.GetComponentInChildren<GunAmmo>().ReloadTime();
                case "block": return player.data.block.Cooldown();
                case "lifeSteal": return player.data.stats.lifeSteal;
                case "health": return player.data.maxHealth;
                // Any unlisted name, such as the "regen" used by the theories, falls through to
                // the regeneration rate.
                default: return player.data.healthHandler.regeneration;
            }
        }

        [Fact]
        public void BloodPactMarksTheEnemyWhoTakesThirtyPercentMoreHalfASecondLater()
        {
            Battle("Blood Pact");
            BloodPactMono mono = Me.GetComponent<BloodPactMono>();
            // Enemy is the only opponent here, so the mark has to fall on it.
            Assert.Equal(Enemy.playerID, mono.MarkedPlayerID);
            Assert.Equal(95f, Me.data.maxHealth, 3);
            Assert.Equal(1.5f, Me.data.weaponHandler.gun.projectileSpeed, 3);

            Shoot(Me, Enemy);
            Assert.Equal(45f, Enemy.data.health, 3);
            Host.Advance(0.6f);
            // The 30% bonus on the 55 hit arrives after the delay: 45 − 16.5 = 28.5.
            Assert.Equal(45f - 55f * 0.3f, Enemy.data.health, 3);
        }

        [Theory]
        [InlineData("Blood Pact: Blood Edge", "damage", 1.2f, 1.8f)]
        [InlineData("Blood Pact: Blood Tempo", "attackSpeed", 0.24f, 0.192f)]
        [InlineData("Blood Pact: Blood Rush", "movementSpeed", 1.2f, 1.5f)]
        [InlineData("Blood Pact: Blood Surge", "projectileSpeed", 2.25f, 4.5f)]
        [InlineData("Blood Pact: Blood Flow", "reload", 1.2f, 0.9f)]
        [InlineData("Blood Pact: Blood Guard", "block", 3.2f, 2.4f)]
        [InlineData("Blood Pact: Blood Leech", "lifeSteal", 0.5f, 1f)]
        [InlineData("Blood Pact: Blood Mend", "regen", 10f, 20f)]
        public void BloodBuffCardsSetTheirStatAndRaiseItWhenTheyHitAnEnemy(string title, string stat, float picked, float buffed)
        {
            // Each row gives the stat after picking and after one hit. For example, Blood Edge's
            // damage goes 1.2 → 1.8 (×1.5), Blood Tempo's attack speed goes 0.24 → 0.192 (×0.8),
            // and Blood Surge's projectile speed doubles, 2.25 → 4.5.
            Battle("Blood Pact", "Blood Pact: Offering", title);
            Assert.Equal(picked, Stat(Me, stat), 3);

            Shoot(Me, Enemy);
            // The buff is read after Shoot's 0.3 s, which is before the mark's delayed bonus
            // lands.
            Assert.True(Me.GetComponent<BloodPactMono>().BloodBuffActive);
            Assert.Equal(buffed, Stat(Me, stat), 3);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void TheBloodBuffLastsTenSecondsAndTenMoreForEachBloodHunger(int hungers)
        {
            // The title list is the three base titles plus one Offering/Hunger pair per hunger, so
            // hungers = 1 gives five titles and a 20 s buff.
            Battle(new[] { "Blood Pact", "Blood Pact: Offering", "Blood Pact: Blood Edge" }.Concat(Enumerable.Repeat(new[] { "Blood Pact: Offering", "Blood Pact: Blood Hunger" }, hungers).SelectMany(t => t)).ToArray());
            Gun gun = Me.data.weaponHandler.gun;
            Shoot(Me, Enemy);
            // Counting Shoot's 0.3 s, the check runs 0.2 s before the buff's end with the buff
            // still on, then 0.3 s after it with the buff gone.
            Host.Advance(9.5f + 10f * hungers);
            Assert.Equal(1.8f, gun.damage, 3);
            Host.Advance(0.5f);
            Assert.Equal(1.2f, gun.damage, 3);
        }

        [Fact]
        public void BloodReflexEmpowersTheShotAfterEachHit()
        {
            Battle("Blood Pact", "Blood Pact: Offering", "Blood Pact: Blood Reflex");
            // 1000 health keeps all three hits from killing. Each shot waits 0.8 s, so the 0.5 s
            // mark bonus is counted in that shot's loss.
            Enemy.data.maxHealth = Enemy.data.health = 1000f;
            float[] lost = new float[3];
            for (int i = 0; i < 3; i++)
            {
                float before = Enemy.data.health;
                Shoot(Me, Enemy, 0.8f);
                lost[i] = before - Enemy.data.health;
            }
            // Each hit and its 30% mark bonus: 55 x1.2, then x1.5 for each shot after a hit.
            Assert.Equal(66f * 1.3f, lost[0], 2);
            // 66 × 1.5 = 99; with the 30% bonus that is 128.7, against 85.8 for the first shot.
            Assert.Equal(99f * 1.3f, lost[1], 2);
            Assert.Equal(99f * 1.3f, lost[2], 2);
        }

        // The extra pick (no title queued for it: a random card the blacklist allows) is one of the class's cards,
        // and the blacklist is back as it was after.
        [Theory]
        [InlineData("Blood Pact", "Blood Pact: Offering", "BloodPact")]
        [InlineData("Elastic", "Elastic: Charge", "Elastic")]
        public void OfferingAndChargeGiveAnExtraPickAmongTheClassCardsOnly(string entry, string title, string family)
        {
            Pick(Me, entry, title);

            // Two queued titles plus the extra pick make three cards, and index 2 is the extra
            // one.
            Assert.Equal(3, Me.data.currentCards.Count);
            Assert.Contains(Me.data.currentCards[2].categories, c => c.name == family + "SubCards");
            var blacklist = ModdingUtils.Extensions.CharacterStatModifiersExtension.GetAdditionalData(Me.data.stats).blacklistedCategories;
            Assert.Contains(blacklist, c => c.name == family + "SubCards");
            // For "Elastic", "ElasticSubCards" is blacklisted again and "NonElasticCards" is not.
            Assert.DoesNotContain(blacklist, c => c.name == "Non" + family + "Cards");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OverdrawSurvivesALethalHitAtOneHealthAndDiesUnlessItHitsWithinFiveSeconds(bool hitBack)
        {
            Battle("Blood Pact", "Blood Pact: Offering", "Blood Pact: Overdraw");
            // 200 damage from Enemy is more than Me's health, so only Overdraw keeps Me alive.
            Me.data.healthHandler.CallTakeDamage(Vector2.up * 200f, Me.transform.position, null, Enemy);
            Assert.False(Me.data.dead);
            Assert.Equal(1f, Me.data.health, 3);
            Host.Advance(0.2f);
            // The bar is reached by object name under the Overdraw indicator, which must exist 0.2
            // s after the save.
            Transform bang = GameObject.Find("BloodPactOverdrawActive").transform.Find("OverdrawBangBar");
            Assert.Equal(new Vector3(0f, 1.48f, 0f), bang.localPosition); // the danger icon stays above, it doesn't orbit as a shard

            if (hitBack)
            {
                Shoot(Me, Enemy);
            }
            // 5.5 s passes the five-second window. With hitBack the hit falls inside it and Me
            // lives; without it Me dies.
            Host.Advance(5.5f);
            Assert.Equal(!hitBack, Me.data.dead);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExecuteHealsAndReloadsWhenYouKillTheMarkedTargetYourself(bool myKill)
        {
            Battle("Blood Pact", "Blood Pact: Offering", "Blood Pact: Execute");
            // The 50 damage is credited to Enemy and drops Me from 90.25 to 40.25. TryUse spends
            // one round, so a kill's heal and reload can both be seen.
            Me.data.healthHandler.CallTakeDamage(Vector2.up * 50f, Me.transform.position, null, Enemy);
            GunAmmo ammo = Me.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>();
            ammo.TryUse();
            // At 10 health one 55 shot kills. At 60 Enemy survives the shot and dies to the
            // sourceless 50 below.
            Enemy.data.health = myKill ? 10f : 60f;

            Shoot(Me, Enemy);
            if (!myKill)
            {
                // The last damage comes from no player (a fall, a fuse): not your kill, though you hit it before.
                Enemy.data.healthHandler.CallTakeDamage(Vector2.up * 50f, Enemy.transform.position);
            }
            Assert.True(Enemy.data.dead);
            // A kill of Me's own brings health back to the full 90.25. Otherwise it stays 50 below
            // it.
            Assert.Equal(myKill ? 90.25f : 40.25f, Me.data.health, 3); // Blood Pact and its Offering: 95% of 95%
            // The round spent by TryUse comes back only when Me made the kill.
            Assert.Equal(myKill ? ammo.maxAmmo : ammo.maxAmmo - 1, ammo.CurrentAmmo());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChainMarksANewTargetWhenTheMarkedOneDies(bool chain)
        {
            Player third = RoundsHost.SpawnPlayer(1);
            Battle(chain ? new[] { "Blood Pact", "Blood Pact: Offering", "Blood Pact: Chain" } : new[] { "Blood Pact" });
            BloodPactMono mono = Me.GetComponent<BloodPactMono>();
            // The mark may fall on either opponent, so the test follows whichever one was chosen.
            Player marked = mono.MarkedPlayerID == third.playerID ? third : Enemy;
            Assert.Equal(marked.playerID, mono.MarkedPlayerID);

            marked.data.healthHandler.CallTakeDamage(Vector2.up * 200f, marked.transform.position, null, Me);
            Host.Advance(0.1f);
            // With Chain the mark moves to the other, living opponent. Without it, MarkedPlayerID
            // falls to -1.
            Assert.Equal(chain ? (marked == third ? Enemy : third).playerID : -1, mono.MarkedPlayerID);
        }

        [Fact]
        public void SealStopsTheMarkedTargetFromBlockingForTwoSeconds()
        {
            Battle("Blood Pact", "Blood Pact: Offering", "Blood Pact: Seal");
            Enemy.data.maxHealth = Enemy.data.health = 1000f;
            // Sealing isn't assumed on the first hit: shooting stops once BPSealedMono appears,
            // after ten tries at most.
            for (int i = 0; i < 10 && Enemy.GetComponent<BPSealedMono>() == null; i++)
            {
                Shoot(Me, Enemy);
            }
            Block block = Enemy.data.block;
            Assert.True(Enemy.GetComponent<BPSealedMono>().IsSealed);
            block.TryBlock();
            // The block attempt fails while the seal holds.
            Assert.False(block.IsBlocking());

            Host.Advance(2f);
            // Resetting the cooldown means the second attempt tests only that the seal ended, not
            // the normal block cooldown.
            block.ResetCD(false);
            block.TryBlock();
            Assert.True(block.IsBlocking());
        }

        [Fact]
        public void ElasticBoostsDamageAndMoveSpeedForFiveSecondsWhenHit()
        {
            Battle("Elastic");
            Assert.Equal(150f, Me.data.maxHealth, 3);
            Assert.NotNull(Me.GetComponent<PainFuelMono>());

            Shoot(Enemy, Me);
            // 150 − 55 = 95 once Enemy's shot lands.
            Assert.Equal(95f, Me.data.health, 3);
            Assert.Equal(1.5f, Stat(Me, "damage"), 3);
            Assert.Equal(1.25f, Stat(Me, "movementSpeed"), 3);
            // After the five-second window damage and movement speed are back at 1.
            Host.Advance(5f);
            Assert.Equal(1f, Stat(Me, "damage"), 3);
            Assert.Equal(1f, Stat(Me, "movementSpeed"), 3);
        }

        // Each sub-card's own stat, then its effect once its holder is hit (boosted, one pressure hit).
        [Theory]
        [InlineData("Elastic: Reflex", "damage", 0.7f, "damage", 1.05f)]
        [InlineData("Elastic: Fury", "damage", 1.1f, "damage", 1.925f)]
        [InlineData("Elastic: Haste", "attackSpeed", 0.24f, "attackSpeed", 0.192f)]
        [InlineData("Elastic: Surge", "projectileSpeed", 1.2f, "projectileSpeed", 1.8f)]
        [InlineData("Elastic: Pressure", "damage", 0.75f, "damage", 1.35f)]
        [InlineData("Elastic: Cadence", "damage", 0.7f, "reload", 1.35f)]
        [InlineData("Elastic: Zen", "health", 180f, "regen", 10f)]
        [InlineData("Elastic: Frenzy", "damage", 0.5f, "damage", 0.75f)]
        [InlineData("Elastic: Bloodrush", "lifeSteal", 0.2f, "lifeSteal", 0.45f)]
        [InlineData("Elastic: Accelerate", "movementSpeed", 1.2f, "movementSpeed", 1.65f)]
        [InlineData("Elastic: Quicken", "projectileSpeed", 1.15f, "attackSpeed", 0.27f)]
        [InlineData("Elastic: Rapid", "damage", 4f, "projectileSpeed", 1.1f)]
        [InlineData("Elastic: Devour", "attackSpeed", 0.15f, "lifeSteal", 0.1f)]
        [InlineData("Elastic: Tempo", "reload", 1.2f, "reload", 0.9f)]
        [InlineData("Elastic: Aegis", "block", 3.2f, "block", 2.4f)]
        [InlineData("Elastic: Rush", "movementSpeed", 1.2f, "movementSpeed", 1.8f)]
        [InlineData("Elastic: Parry", "block", 4f, "block", 3.6f)]
        public void ElasticCardsSetTheirStatAndAddTheirEffectWhenTheHolderIsHit(string title, string stat, float picked, string hitStat, float hit)
        {
            // The hit values are worked from the pick values. Reflex gives 0.7 × 1.5 = 1.05, Fury
            // gives 1.1 × 1.75 = 1.925, and Zen raises max health to 180 and gives 10 regeneration
            // once hit.
            Battle("Elastic", "Elastic: Charge", title);
            Assert.Equal(picked, Stat(Me, stat), 3);

            Shoot(Enemy, Me);
            Assert.Equal(hit, Stat(Me, hitStat), 3);
        }

        // The block cooldown in force is already held at its 1.5 s floor (GARRALORBalanceMono) before the boost.
        [Theory]
        [InlineData("Elastic: Tempo", "reload", 1.5f, 0f)]
        [InlineData("Elastic: Aegis", "block", 4f, 1.5f)]
        public void TempoAndAegisBoostsStopAtAFifthWhenStacked(string title, string stat, float basis, float floor)
        {
            // Five Charge/sub-card pairs. For Tempo the value is 1.5 × 0.8⁵ = 0.49152, × 0.2 =
            // 0.0983. For Aegis, 4 × 0.8⁵ = 1.311 is raised to the 1.5 floor, then × 0.2 = 0.3.
            Battle(new[] { "Elastic" }.Concat(Enumerable.Repeat(new[] { "Elastic: Charge", title }, 5).SelectMany(t => t)).ToArray());
            Shoot(Enemy, Me);
            Assert.Equal(Mathf.Max(basis * Mathf.Pow(0.8f, 5), floor) * 0.2f, Stat(Me, stat), 3);
        }

        [Theory]
        [InlineData("Elastic: Pain Fuel", 8f)]
        [InlineData("Elastic: Frenzy", 6f)]
        public void PainFuelAddsThreeSecondsToTheBoostAndFrenzyOneAHit(string title, float seconds)
        {
            Battle("Elastic", "Elastic: Charge", title);
            PainFuelMono mono = Me.GetComponent<PainFuelMono>();
            // A zero wait starts the clock at firing, so the flight time counts toward the boost.
            Shoot(Enemy, Me, 0f);
            // The base 5 s boost plus Pain Fuel's 3 s gives 8 s, and plus Frenzy's 1 s for this
            // single hit gives 6 s. The boost is checked 0.2 s before that end and again 0.3 s
            // after it.
            Host.Advance(seconds - 0.2f);
            Assert.True(mono.speedBoostActive);
            Host.Advance(0.5f);
            Assert.False(mono.speedBoostActive);
        }

        [Fact]
        public void RecoupHealsAQuarterOfAHitHalfASecondLater()
        {
            Battle("Elastic", "Elastic: Charge", "Elastic: Recoup");
            Shoot(Enemy, Me);
            Assert.Equal(95f, Me.data.health, 3);
            Host.Advance(0.5f);
            // A quarter of 55 is 13.75, so health reaches 108.75.
            Assert.Equal(95f + 55f * 0.25f, Me.data.health, 3);
        }

        [Fact]
        public void ElasticReflexEmpowersTheFirstShotAfterBeingHit()
        {
            Battle("Elastic", "Elastic: Charge", "Elastic: Reflex");
            Enemy.data.maxHealth = Enemy.data.health = 1000f;
            // Enemy's hit on Me sets up both the Elastic boost and Reflex's empowered shot.
            Shoot(Enemy, Me);
            float[] lost = new float[2];
            for (int i = 0; i < 2; i++)
            {
                float before = Enemy.data.health;
                Shoot(Me, Enemy);
                lost[i] = before - Enemy.data.health;
            }
            // 55 x0.7 x1.5 while boosted, x1.5 again for the first shot only.
            Assert.Equal(55f * 1.05f * 1.5f, lost[0], 2);
            // 55 × 0.7 × 1.5 = 57.75 per boosted shot, and the first shot gets a further ×1.5 for
            // 86.625.
            Assert.Equal(55f * 1.05f, lost[1], 2);
        }
    }
}
