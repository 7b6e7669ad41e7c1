using System.Linq;
using DalbeVel.Cards;
using DalbeVel.Effects;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace DalbeVel.Tests
{
    public class BeltavikSecondTests : GameTest
    {
        private readonly ITestOutputHelper output;

        public BeltavikSecondTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        private static void Shoot(Player from, Player at)
        {
            Vector3 aim = (at.transform.position - from.transform.position).normalized;
            from.data.aimDirection = aim;
            from.data.input.aimDirection = aim;
            Assert.True(from.data.weaponHandler.gun.Attack(0f, true, 1f, 1f, false));
        }

        private void Log(string what) => output.WriteLine($"{Time.time:0.00} {what}: me {Me.data.health:0.#}/{Me.data.maxHealth:0.#} enemy {Enemy.data.health:0.#}/{Enemy.data.maxHealth:0.#}");

        [Fact]
        public void ExploreBomber()
        {
            Pick(Me, "Bomberman");
            Trigger(GameModeHooks.HookBattleStart);
            Trigger(GameModeHooks.HookPointStart);
            Me.data.block.TryBlock();
            for (int i = 0; i < 30; i++)
            {
                Host.Advance(0.1f);
                var m = Object.FindObjectsOfType<BombermanMine>().FirstOrDefault();
                output.WriteLine($"{Time.time:0.00} mine {(m != null ? m.transform.position.ToString() : "-")}  me {Me.transform.position} {Me.data.health}");
                if (i == 22) Enemy.transform.position = Me.transform.position + Vector3.right;
            }
            Log("end");
        }

        [Fact]
        public void ExploreScorpionAegisBomber()
        {
            Pick(Me, "Scorpion", "Aegis", "Bomberman");
            Trigger(GameModeHooks.HookBattleStart);
            Trigger(GameModeHooks.HookPointStart);
            Log("start");
            Me.data.block.TryBlock();
            for (int i = 0; i < 15; i++)
            {
                Host.Advance(0.1f);
                output.WriteLine($"{Time.time:0.00} enemy at {Enemy.transform.position} stunned {Enemy.data.isStunned} mines {Object.FindObjectsOfType<BombermanMine>().Length}");
            }
            Shoot(Enemy, Me);
            Host.Advance(0.5f);
            Log("after enemy shot");
        }
    }
}
