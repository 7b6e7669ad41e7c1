/*
 * Cards are picked for the fixture's two players, Me and Enemy. The tests then move the simulated
 * host forward or fire game-mode hooks, and check the cards, components and stats that result. The
 * aura theory takes its rows from Auras. Each row carries a function that measures one stat, run
 * on both players before and after the picks. The other facts cover removal, Dominion's extra
 * pick, the cards Planet and Thunder Core open, and damage or healing counted in host seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalbeVel.Cards;
using DalbeVel.Effects;
using ModdingUtils.Extensions;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    // Dominion and the ten auras (with their hidden debuffs), Planet, Thunder Core, Arc Field, Gravity Surge.
    public class AuraTests : GameTest
    {
        private static GunAmmo Ammo(Player p) => p.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>();

        // Each aura: the debuff its holder's enemies receive, what that debuff changes on them, and by what factor
        // (the plain form; the Boss form when the holder already holds another aura).
        public static IEnumerable<object[]> Auras()
        {
            // Each stat function measures one number on the player it is given, and may change
            // that player's health to do so. Weakening sets health to 50, heals 10 and returns
            // what was gained. A plain Weakened enemy should therefore gain 10 × 0.7 = 7.
            var auras = new List<(string aura, string debuff, Func<Player, float> stat, float plain, float boss)>
            {
                ("Weakening", "Weakened", p => { p.data.health = 50f; p.data.healthHandler.Heal(10f); return p.data.health - 50f; }, 0.7f, 0.5f),
                ("Soft Ricochet", "Soft Ricochet", p => p.data.weaponHandler.gun.dmgMOnBounce, 0.7f, 0.5f),
                ("Cold Water", "Cold Water", p => p.data.weaponHandler.gun.projectileSpeed, 0.8f, 0.65f),
                ("Heavy Hands", "Heavy Hands", p => p.data.weaponHandler.gun.attackSpeed, 1.25f, 1.5f),
                ("Overheated", "Overheated", p => Ammo(p).ReloadTime(), 1.3f, 1.6f),
                ("Death Sentence", "Death Sentence", p => p.data.maxHealth, 0.85f, 0.7f),
                ("Broken Burst", "Broken Burst", p => Ammo(p).maxAmmo, 2f / 3f, 1f / 3f),
                // The enemy deals 20 damage to the holder and loses a share of it.
                ("Blood Rot", "Blood Rot", p =>
                {
                    // For p = Enemy, the other player is Me, the aura holder, and Enemy is passed
                    // as the damage source. With plain Blood Rot, its health goes from 100 to 97:
                    // a loss of 3 on a 20-damage hit.
                    Player other = PlayerManager.instance.players.First(o => o != p);
                    p.data.health = 100f;
                    other.data.healthHandler.CallTakeDamage(Vector2.right * 20f, other.transform.position, null, p, true);
                    return p.data.health;
                }, 0.97f, 0.94f),
                ("Slow Step", "Slow Step", p => p.data.stats.movementSpeed, 0.85f, 0.7f),
                ("Suppression", "Suppression", p => p.data.block.Cooldown(), 1.25f, 1.5f),
            };
            // Each aura gives two rows: the plain factor, and the Boss factor with the flag that
            // makes the test take a second aura first.
            foreach (var a in auras)
            {
                yield return new object[] { "Aura: " + a.aura, a.debuff, a.stat, a.plain, false };
                yield return new object[] { "Aura: " + a.aura, a.debuff + " (Boss)", a.stat, a.boss, true };
            }
        }

        [Theory]
        [MemberData(nameof(Auras))]
        public void AnAuraGivesEachEnemyItsDebuff(string aura, string debuff, Func<Player, float> stat, float factor, bool boss)
        {
            // Both stats are read before any pick, so the factor is measured against the
            // unmodified enemy and the holder's own value can be checked as unchanged.
            float before = stat(Enemy);
            float mine = stat(Me);
            // The first aura must differ from the one under test, so Soft Ricochet's own row takes
            // Cold Water instead.
            string other = aura == "Aura: Soft Ricochet" ? "Aura: Cold Water" : "Aura: Soft Ricochet";

            // In the Boss case the holder already has one aura when the tested one arrives. The
            // enemy then ends with two debuff cards, and the last is the Boss form.
            if (boss)
            {
                Pick(Me, "Dominion", other);
            }
            Pick(Me, "Dominion", aura);

            Assert.Equal(debuff, Enemy.data.currentCards.Last().cardName);
            Assert.Equal(boss ? 2 : 1, Enemy.data.currentCards.Count);
            // Compared to three decimal places; for plain Heavy Hands, an attack speed s must
            // become 1.25 × s.
            Assert.Equal(before * factor, stat(Enemy), 3);
            Assert.Equal(mine, stat(Me), 3);
        }

        [Fact]
        public void RemovingTheAuraTakesItsDebuffBack()
        {
            Pick(Me, "Dominion", "Aura: Slow Step");
            Assert.NotNull(Enemy.GetComponent<SlowStepEffect>());

            CardInfo aura = Me.data.currentCards.Single(c => c.cardName == "Aura: Slow Step");
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, aura);
            // The short advance lets the removal and its cleanup run before the checks.
            Host.Advance(0.1f);

            Assert.Equal(new[] { "Dominion" }, Me.data.currentCards.Select(c => c.cardName));
            Assert.Empty(Enemy.data.currentCards);
            // Movement speed back at 1 shows the debuff's change was undone, not just its card
            // dropped.
            Assert.Equal(1f, Enemy.data.stats.movementSpeed, 4);
        }

        [Fact]
        public void DominionsExtraPickIsDrawnFromTheAurasOnly()
        {
            // No title queued for the extra pick: it is drawn from what the player may take.
            Pick(Me, "Dominion");

            Assert.Equal(2, Me.data.currentCards.Count);
            // The second card is the one the extra pick drew.
            Assert.Contains(Me.data.currentCards[1].categories, c => c.name == "AuraCards");
            Assert.NotNull(Me.GetComponent<DominionMono>());
            // The drawn aura still hands the enemy its one debuff card.
            Assert.Single(Enemy.data.currentCards);
            // Once the pick is over, the auras are closed again and the other cards open.
            List<CardCategory> blacklist = Me.data.stats.GetAdditionalData().blacklistedCategories;
            Assert.Contains(blacklist, c => c.name == "AuraCards");
            Assert.DoesNotContain(blacklist, c => c.name == "NonAuraCards");
        }

        [Fact]
        public void PlanetAndThunderCoreOpenArcFieldAndPlanetOpensGravitySurge()
        {
            Pick(Me, "Thunder Core");
            Assert.False(CardChoice.canPick(Me, ArcFieldCard.cardInfoSelf));
            Assert.False(CardChoice.canPick(Me, GravitySurgeCard.cardInfoSelf));

            Pick(Me, "Planet");
            Assert.True(CardChoice.canPick(Me, ArcFieldCard.cardInfoSelf));
            Assert.True(CardChoice.canPick(Me, GravitySurgeCard.cardInfoSelf));
            // canPick answers per player, so the enemy stays closed even though Me took Planet.
            Assert.False(CardChoice.canPick(Enemy, ArcFieldCard.cardInfoSelf));

            // Losing Planet closes both again.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards.Single(c => c.cardName == "Planet"));
            Host.Advance(0.1f);
            Assert.False(CardChoice.canPick(Me, ArcFieldCard.cardInfoSelf));
            Assert.False(CardChoice.canPick(Me, GravitySurgeCard.cardInfoSelf));
        }

        [Fact]
        public void PlanetRegeneratesOnePercentPerSecondPerCopy()
        {
            Pick(Me, "Planet", "Planet");
            Assert.NotNull(Me.GetComponent<GravityFieldMono>());
            // The point-start hook starts the field, and health is then set to half so there is
            // room to heal.
            Trigger(GameModeHooks.HookPointStart);
            Me.data.health = 50f;

            Host.Advance(1f);

            // Two copies are expected to add about 2 health in one second, so 50 becomes 52, give
            // or take 0.2 for step timing.
            Assert.InRange(Me.data.health, 51.8f, 52.2f);
        }

        [Fact]
        public void ArcFieldStrikesAnEnemyWithinReachEveryTick()
        {
            Pick(Me, "Thunder Core", "Planet", "Arc Field");
            Trigger(GameModeHooks.HookPointStart);
            Enemy.transform.position = Me.transform.position + new Vector3(3f, 0f, 0f);

            // Within 0.5 s the ticks fall at 0.15, 0.30 and 0.45 s. Three strikes of 1 on a
            // 100-health enemy leave 97.
            Host.Advance(0.5f);

            // 1% of max health every 0.15 s.
            Assert.Equal(97f, Enemy.data.health, 1);
        }

        [Fact]
        public void GravitySurgeGivesHealthAndItsBlockPullsTheEnemy()
        {
            Pick(Me, "Planet", "Gravity Surge");
            // Holding both cards brings maximum health to 150.
            Assert.Equal(150f, Me.data.maxHealth, 2);
            Trigger(GameModeHooks.HookPointStart);
            float distance = Vector3.Distance(Me.transform.position, Enemy.transform.position);

            Host.Advance(0.1f);
            // The first advance lets the picked cards start before the block is forced through
            // RPCA_DoBlock.
            Me.data.block.RPCA_DoBlock(true);
            Host.Advance(0.1f);

            // The pull must close the gap by more than 2 m within 0.1 s of the block.
            Assert.True(Vector3.Distance(Me.transform.position, Enemy.transform.position) < distance - 2f);
        }

        [Fact]
        public void ThunderCoreKeepsItsStacksAcrossPointsAndItsBulletsArcLightning()
        {
            Pick(Me, "Thunder Core");
            // Picking a second copy after the point-end hook checks that the first copy's stack
            // survives the point.
            Trigger(GameModeHooks.HookPointEnd);
            Pick(Me, "Thunder Core");

            Gun gun = Me.data.weaponHandler.gun;
            Assert.Equal(2, Me.GetComponent<ElectricBulletEffect>().stackCount);
            // Two copies still add only one electric spawn entry; the stack count is what scales
            // the strike.
            Assert.Single(gun.objectsToSpawn, o => o.AddToProjectile != null && o.AddToProjectile.name == "A_ElectricBullet");

            // A bullet passing about 2.5 m over the enemy strikes it: 5% of its damage per copy, every 0.15 s.
            Trigger(GameModeHooks.HookPointStart);
            // The enemy stands at the shooter's height and the aim tilts 0.3 upward, so the bullet
            // passes over the enemy rather than hitting it.
            Enemy.transform.position = new Vector3(0f, Me.transform.position.y, 0f);
            Me.data.aimDirection = new Vector3(1f, 0.3f, 0f).normalized;
            Me.data.input.aimDirection = Me.data.aimDirection;
            gun.Attack(0f);
            Host.Advance(0.26f);

            // Two copies at 5% of 55 damage give 5.5 per strike, and one strike in 0.26 s leaves
            // 94.5.
            Assert.Equal(100f - 55f * 0.1f, Enemy.data.health, 1);
        }
    }
}
