using System;
using System.Linq;
using DalbeVel.Effects;
using DalbeVel.MonoBehaviors;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace DalbeVel.Tests
{
    public class BundleTests : GameTest
    {
        private readonly ITestOutputHelper output;
        public BundleTests(ITestOutputHelper output) { this.output = output; }

        [Theory]
        [InlineData("Bullet Teleporter")]
                public void ProbeBlock(string title)
        {
            Pick(Me, title);
            Trigger(GameModeHooks.HookBattleStart);
            Trigger(GameModeHooks.HookPointStart);
            output.WriteLine($"start me {Me.transform.position} enemy {Enemy.transform.position}");
            Me.data.block.TryBlock();
            output.WriteLine($"blocking {Me.data.block.IsBlocking()} charged {Me.GetComponent<BulletTeleporterMono>()?.IsCharged} list {Me.data.block.BlockAction?.GetInvocationList().Length}");
            Engine.Step(0.02f);
            output.WriteLine($"charged {Me.GetComponent<BulletTeleporterMono>()?.IsCharged} speedfx {Me.GetComponent<BulletTeleporterSpeedEffect>() != null} speed {Me.data.weaponHandler.gun.projectileSpeed}");
            Engine.Step(0.02f);
            output.WriteLine($"charged {Me.GetComponent<BulletTeleporterMono>()?.IsCharged} speedfx {Me.GetComponent<BulletTeleporterSpeedEffect>() != null} speed {Me.data.weaponHandler.gun.projectileSpeed}");
            Host.Advance(0.1f);
            output.WriteLine($"after block me {Me.transform.position} enemy {Enemy.transform.position} charged {Me.GetComponent<BulletTeleporterMono>()?.IsCharged}");
            Me.data.weaponHandler.gun.Attack(0f);
            Host.Advance(0.02f);
            output.WriteLine("markers " + UnityEngine.Object.FindObjectsOfType<TeleportBulletMarker>().Length + " bullets " + UnityEngine.Object.FindObjectsOfType<ProjectileHit>().Length);
            for (int i = 0; i < 15; i++)
            {
                Host.Advance(0.2f);
                output.WriteLine($"{i} me {Me.transform.position} enemy {Enemy.transform.position} hp {Enemy.data.health}");
            }
        }
    }
}
