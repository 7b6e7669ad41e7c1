using DalbeVel.Cards;
using DalbeVel.Effects;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    // Slips in the mod seen in play (the block cooldown floor, Immunity: Rooted at the map's edge, Bounce Converter's health).
    public class SlipTests : GameTest
    {
        // Five Step Back take the cooldown in force under 1.5 s: Dominion's mono (alone, without the
        // GARRALORBalanceMono every player gets) and GARRALORBalanceMono each raise it back to the floor, and only
        // while it is under.
        [Fact]
        public void TheBlockCooldownFloorHoldsTheCooldownInForce()
        {
            Pick(Me, "Dominion", "Aura: Weakening", "Step Back", "Step Back", "Step Back", "Step Back", "Step Back");
            // With the balance mono gone, a passing check on Me can come only from DominionMono.
            Object.Destroy(Me.GetComponent<GARRALORBalanceMono>());
            Pick(Enemy, "Step Back", "Step Back", "Step Back", "Step Back", "Step Back");
            Host.Advance(1.1f);

            Assert.NotNull(Me.GetComponent<DominionMono>());
            Assert.Equal(1.5f, Me.data.block.Cooldown(), 3);
            Assert.Equal(1.5f, Enemy.data.block.Cooldown(), 3);

            // A boost held at the floor while it lasts leaves no raise behind once it ends.
            foreach (float boost in new[] { 0.2f, 5f })
            {
                // Multiplied rather than assigned: 0.2 then 5 returns cdMultiplier to its start,
                // so the second pass checks that no raise was left behind.
                Me.data.block.cdMultiplier *= boost;
                Enemy.data.block.cdMultiplier *= boost;
                Host.Advance(1.1f);
                Assert.Equal(1.5f, Me.data.block.Cooldown(), 3);
                Assert.Equal(1.5f, Enemy.data.block.Cooldown(), 3);
            }
        }

        // A bullet (with knockback enough to show) pushes the enemy but not the Rooted holder; dropped below
        // the map, both are pushed back up by the edge as often, so both take the same edge hits.
        [Fact]
        public void RootedBlocksBulletKnockbackButNotTheEdgePush()
        {
            Pick(Me, "Immunize", "Immunity: Rooted");
            Host.Advance(0.5f);
            foreach (Player shooter in new[] { Enemy, Me })
            {
                Player target = shooter == Me ? Enemy : Me;
                Vector2 before = target.data.playerVel.position;
                Vector3 aim = (target.transform.position - shooter.transform.position).normalized;
                shooter.data.aimDirection = aim;
                shooter.data.input.aimDirection = aim;
                // Knockback of 100 makes any push stand far above the 0.01 m tolerance below.
                shooter.data.weaponHandler.gun.knockback = 100f;
                Assert.True(shooter.data.weaponHandler.gun.Attack(0f, true, 1f, 1f, false));
                Host.Advance(0.4f);
                Assert.True(target.data.health < 100f);
                // Only the Rooted holder, Me, may stay within 0.01 m horizontally.
                Assert.Equal(target == Me, Mathf.Abs(target.data.playerVel.position.x - before.x) < 0.01f);
                // Reset so the next shot and the edge check start from 100.
                target.data.health = 100f;
            }

            // Same depth, 20 apart, so the edge treats both alike.
            Me.data.playerVel.position = new Vector2(-10f, -25f);
            Enemy.data.playerVel.position = new Vector2(10f, -25f);
            Host.Advance(0.8f);
            Assert.True(Enemy.data.health < 100f);
            // Equal health means both took the same edge hits.
            Assert.Equal(Enemy.data.health, Me.data.health);
        }

        // Bounce Converter trades bounces for max health, health with it: one bounce +10%, eleven or more double.
        [Fact]
        public void BounceConverterMultipliesMaxHealthAndHealth()
        {
            Pick(Enemy, "Destroyer", "Bounce Converter");
            // Destroyer supplies the one bounce: 100 × 1.1 = 110.
            Assert.Equal(110f, Enemy.data.maxHealth, 3);
            Assert.Equal(110f, Enemy.data.health, 3);

            // Set before the pick so Bounce Converter counts eleven bounces: 100 doubles to 200.
            Me.data.weaponHandler.gun.reflects = 11;
            Pick(Me, "Bounce Converter");
            Assert.Equal(200f, Me.data.maxHealth, 3);
            Assert.Equal(200f, Me.data.health, 3);
        }
    }
}
