using System.Linq;
using DalbeVel.Cards;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    // The game and engine stand-ins where cards depend on them.
    public class StandInTests : GameTest
    {
        private static void Begin()
        {
            Host.Advance(0.1f);
            Trigger(GameModeHooks.HookBattleStart);
            Trigger(GameModeHooks.HookPointStart);
            GameManager.instance.battleOngoing = true;
        }

        // The holder dies with the enemy 16 m away, out of Kamikaze's 15 m, and the enemy is then brought within 5 m.
        private void DieAndBringTheEnemyIn()
        {
            // 1000 damage from Enemy far exceeds 100 health, so Me dies at once.
            Me.data.healthHandler.CallTakeDamage(Vector2.up * 1000f, Me.transform.position, null, Enemy, true);
            Host.Advance(0.1f);
            // Full health shows the death itself reached no one 16 m away.
            Assert.Equal(100f, Enemy.data.health, 3);
            // Moved only after the death, so only a later blast can reach it.
            Enemy.transform.position = Me.transform.position + new Vector3(5f, 0f, 0f);
        }

        // The mine is tossed up, falls back onto the floor (top at y -9), arms and goes off under its owner and the
        // enemy beside it: the enemy takes the blast, the owner (Safety Detonator) none.
        [Fact]
        public void BombermansMineLandsArmsAndGoesOffSparingASafetyDetonatorOwner()
        {
            Pick(Me, "Bomberman", "Immunize", "Immunity: Safety Detonator");
            Begin();
            Enemy.transform.position = Me.transform.position + new Vector3(1.5f, 0f, 0f);

            Me.data.block.TryBlock();
            // Single fails if the block dropped no mine or several.
            BombermanMine mine = Object.FindObjectsOfType<BombermanMine>().Single();
            Host.Advance(1.5f);
            // Resting just above the floor top at y -9.
            Assert.InRange(mine.transform.position.y, -8.8f, -8.7f);

            Host.Advance(0.7f);
            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(mine == null);
            // 82.5 blast damage takes the enemy from 100 to 17.5.
            Assert.Equal(100f - 82.5f, Enemy.data.health, 3);
            Assert.Equal(100f, Me.data.health, 3);
        }

        // One Planet's steady pull (30 u/s² beyond 10 m) drifts the enemy, 16 m away, into Arc Field's reach.
        [Fact]
        public void OnePlanetDrawsTheEnemyIntoArcField()
        {
            Pick(Me, "Thunder Core", "Planet", "Arc Field");
            Begin();

            Host.Advance(9f);

            Assert.True(Vector3.Distance(Me.transform.position, Enemy.transform.position) < 4f);
            // The message shows the actual health on failure.
            Assert.True(Enemy.data.health < 100f, "enemy health " + Enemy.data.health);
        }

        // The enemy is brought within 10 m before the revive: the revive's blast hits it.
        [Fact]
        public void PhoenixSurgesReviveBlastHitsAnEnemyBroughtInAfterTheDeath()
        {
            Pick(Me, "Kamikaze", "Phoenix Surge");
            Begin();
            DieAndBringTheEnemyIn();

            Host.Advance(1f);
            Assert.False(Me.data.dead);
            Assert.True(Enemy.data.dead);
        }

        // Kamikaze's own blast (its mono going while its holder lies dead) takes its visual from the game's Overpower card.
        [Fact]
        public void KamikazesOwnBlastGoesOffWithItsVisualFromOverpower()
        {
            Pick(Me, "Kamikaze");
            Begin();
            DieAndBringTheEnemyIn();
            Assert.True(Me.data.dead);

            // The enemy dies only after this removal and a 0.1 s step.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(Me, Me.data.currentCards.Single(c => c.cardName == "Kamikaze"));
            Host.Advance(0.1f);

            Assert.True(Enemy.data.dead);
        }

        // The enemy holds Weakened and Blood Rot (Boss); at full health, its first bullet costs it 30% of the damage,
        // which Weakened does not scale.
        [Fact]
        public void BloodRotDrainsADealerAtFullHealthOnItsFirstHit()
        {
            Pick(Me, "Dominion", "Aura: Weakening");
            Pick(Me, "Dominion", "Aura: Blood Rot");
            Begin();
            // Order follows the picks: Weakening's Dominion comes first.
            Assert.Equal(new[] { "Weakened", "Blood Rot (Boss)" }, Enemy.data.currentCards.Select(c => c.cardName));

            Vector3 aim = (Me.transform.position - Enemy.transform.position).normalized;
            Enemy.data.aimDirection = aim;
            Enemy.data.input.aimDirection = aim;
            Assert.True(Enemy.data.weaponHandler.gun.Attack(0f, true, 1f, 1f, false));
            Host.Advance(0.4f);

            // Me takes 55 from the single bullet.
            Assert.Equal(45f, Me.data.health, 3);
            // 30% of 55 is 16.5, unscaled by Weakened: 100 becomes 83.5.
            Assert.Equal(100f - 0.3f * 55f, Enemy.data.health, 3);
        }
    }
}
