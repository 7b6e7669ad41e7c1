// The example host: picks by title only as the game offers them, and the mouse on the aimed enemy (Sun Strike).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    public class ExampleHostTests : GameTest, IDisposable
    {
        // The mouse the host set while playing a point stays put; the other tests play without one.
        public void Dispose()
        {
            Input.mousePresent = false;
        }

        // What the host writes (lines and errors) while the action runs.
        private static string Output(Action action)
        {
            // Both streams go to one writer, so a refusal written as an error is caught too.
            StringWriter writer = new StringWriter();
            TextWriter output = Console.Out;
            TextWriter errors = Console.Error;
            Console.SetOut(writer);
            Console.SetError(writer);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a throwing action leaves later tests with the real
                // console.
                Console.SetOut(output);
                Console.SetError(errors);
            }
            return writer.ToString();
        }

        // The second stage is taken after Necronomicon; without it the title is refused (a line) and the round draws
        // as an untitled one does.
        [Fact]
        public void ATitleThePlayerMayNotTakeIsRefusedAndTheRoundDrawsAsAnUntitledOne()
        {
            Pick(Me, "Necronomicon", "Necronomicon II: Power");
            string refused = Output(() => Pick(Enemy, "Necronomicon II: Power"));

            Assert.Equal(new[] { "Necronomicon", "Necronomicon II: Power" }, Me.data.currentCards.Select(c => c.cardName).Take(2));
            // Players are numbered from 0: Me is player 0, Enemy player 1.
            Assert.Contains("player 1 may not take Necronomicon II: Power", refused);
            Assert.NotEmpty(Enemy.data.currentCards);
            Assert.DoesNotContain(Enemy.data.currentCards, c => c.cardName == "Necronomicon II: Power");
        }

        // The host aims with the mouse on the enemy: Sun Strike's beam lands on it two seconds after the block.
        [Fact]
        public void SunStrikesBeamHitsTheEnemyTheHostAimsAt()
        {
            Pick(Me, "Sun Strike");
            foreach (Player player in match.players)
            {
                // Health this high keeps everyone alive through the 4 s point, so the beam's full
                // 165 is logged as a hit.
                player.data.maxHealth = player.data.health = 100000f;
            }

            string played = Output(() => match.PlayPoint(4f));

            Assert.Contains("player 0 blocks", played);
            Assert.Contains("player 1 hit by player 0: 165 damage", played);
        }
    }
}
