using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ArtificerRework.Tests
{
    public class FlamethrowerTests
    {
        /// <summary>Runs the example with these Flamethrower settings written in the config first (stamped with
        /// the current ConfigVersion, so the update migration keeps them).</summary>
        private static string Run(string settings, params string[] args)
        {
            var dir = Host.NewConfigDir();
            File.WriteAllText(Host.CfgPath(dir), "[0. General]\nConfigVersion = 1.3.0\n[5. Special - Flamethrower]\n" + settings + "\n");
            var output = Host.Run(new[] { "--config", dir, "--press", "special" }.Concat(args).ToArray());
            Assert.DoesNotContain("[Error", output);
            return output;
        }

        private static int Hits(string output, string victim, string type) =>
            Regex.Matches(output, $@"damage victim={victim} amount=\S+ .* type={type}").Count;

        [Theory]
        [InlineData(true, "EmberVfx")]
        [InlineData(false, "")]
        public void ReachesPastTheDefaultRangeAndMarksWithEmber(bool visual, string fx)
        {
            // The game's own range is 20 m; the default Range of 32 reaches the enemy at 28 m.
            var output = Run($"EmberVisual = {visual}", "--enemy", "0,0,28:1000", "--seconds", "1.6");
            Assert.Contains("t=0.74 damage victim=Enemy1 amount=16.5 ", output);
            Assert.Contains("t=1.24 damage victim=Enemy1 amount=5.4 attacker=MageBody(Clone) inflictor=MageBody(Clone) type=DoT/Special", output);
            Assert.Matches($@"enemy Enemy1 .*buffs=\[bdArtiReworkEmber x1.* fx=\[{fx}\]", output);
        }

        [Theory]
        [InlineData(true, "0", true, true)]
        [InlineData(true, "1", true, true)]
        [InlineData(false, "0", true, false)] // the activation ends the sprint
        [InlineData(false, "1", false, true)] // the sprint at 1 s ends the channel
        public void AgileKeepsBothTheChannelAndTheSprint(bool agile, string sprintAt, bool fullChannel, bool sprinting)
        {
            var output = Run($"Agile = {agile}", "--enemy", "0,0,10:1000", "--sprint-at", sprintAt, "--seconds", "2.8");
            Assert.Equal(fullChannel, Hits(output, "Enemy1", "(IgniteOnHit|Generic)/Special") > 10);
            Assert.Contains($"sprinting={sprinting}", output);
        }

        [Fact]
        public void EmberTicksWithTheAttackersDamageEveryInterval()
        {
            // Level 2: damage 14.4, so 0.45 × 14.4 = 6.48 each 0.5 s from the first flame hit at 0.74.
            var output = Run("", "--level", "2", "--enemy", "0,0,10:1000", "--seconds", "3.3");
            var ticks = Regex.Matches(output, @"t=(\S+) damage victim=Enemy1 amount=(\S+) .*type=DoT/Special")
                .Select(m => m.Groups[1].Value + "@" + m.Groups[2].Value);
            Assert.Equal(new[] { "1.24@6.48", "1.74@6.48", "2.24@6.48", "2.74@6.48", "3.24@6.48" }, ticks);
        }

        [Theory]
        // Enemy1 dies during the channel: the blast is the Mage's hit while flamethrowing and marks.
        [InlineData("40", "1.5", "", true)]
        [InlineData("40", "1.5", "DeathExplosionProcCoefficient = 0", false)]
        // Enemy1 dies by Ember after the channel: the Weapon machine is idle; only the spread marks.
        [InlineData("280", "4.4", "", false)]
        [InlineData("280", "4.4", "DeathExplosionSpreadsEmber = true", true)]
        public void DeathWithEmberBlastsTheNeighbourAndMarksOnlyByTheRules(string hp, string seconds, string settings, bool marked)
        {
            var output = Run(settings, "--enemy", $"0,0,10:{hp}", "--enemy", "8,0,10:1000", "--enemy", "30,0,10:1000",
                "--seconds", seconds);
            Assert.Contains("death victim=Enemy1", output);
            Assert.Contains("damage victim=Enemy2 amount=30 attacker=MageBody(Clone) inflictor=MageBody(Clone) type=IgniteOnHit/Special", output);
            Assert.DoesNotContain("damage victim=Enemy3", output);
            Assert.Equal(marked, Regex.IsMatch(output, @"enemy Enemy2 .*bdArtiReworkEmber"));
        }

        [Fact]
        public void DeathWithoutEmberDoesNotBlast()
        {
            var dir = Host.NewConfigDir();
            var output = Host.Run("--config", dir, "--press", "primary", "--enemy", "0,0,10:10", "--enemy", "8,0,10:1000", "--seconds", "1");
            Assert.Contains("death victim=Enemy1", output);
            Assert.DoesNotContain("damage victim=Enemy2", output);
        }

        [Theory]
        [InlineData("0,40,0", "AirThrust = 40", "vel=(0.00, 35.00, 0.00)")]  // up to the cap
        [InlineData("0,0,0", "AirThrust = 40", "vel=(0.00, 0.00, 0.00)")]   // not on the ground
        [InlineData("0,40,0", "AirThrust = 0", "vel=(0.00, -24.72, 0.00)")] // off: only the fall
        public void ThrustPushesOppositeTheAimInTheAirUpToTheCap(string at, string settings, string velocity)
        {
            var output = Run(settings, "--at", at, "--aim", "0,-1,0", "--seconds", "2.5");
            Assert.Contains("player pos=(0.00, ", output);
            Assert.Contains(velocity + " sprinting=", output);
        }
    }
}
