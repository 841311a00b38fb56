using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ArtificerRework.Tests
{
    public class IonGlideTests
    {
        private const float Dt = 0.02f, G = 9.81f;

        /// <summary>Runs the example with Ion Glide enabled (settings below the Ion Glide section) and the special pressed.</summary>
        private static string Run(bool vanillaStates, string ionSettings, string general, params string[] args)
        {
            var dir = Host.NewConfigDir();
            File.WriteAllText(Host.CfgPath(dir), "[0. General]\nConfigVersion = 1.3.0\nUseVanillaAnimationStates = " + vanillaStates +
                "\n" + general + "\n[6. Special - Ion Glide]\nEnabled = true\n" + ionSettings + "\n");
            var output = Host.Run(new[] { "--config", dir, "--press", "special" }.Concat(args).ToArray());
            Assert.DoesNotContain("[Error", output);
            return output;
        }

        /// <summary>The player's printed velocity at time t.</summary>
        private static double[] Vel(string output, string t)
        {
            var m = Regex.Match(output, "t=" + t + @" player pos=\(.*?\) vel=\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
            Assert.True(m.Success, "no player line at t=" + t);
            return Enumerable.Range(1, 3).Select(i => double.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
        }

        private static double Len(double[] v) => Math.Sqrt(v.Sum(x => x * x));

        [Theory]
        [InlineData(true, "", "", "MageBodyFlyUp", "IonGlideVanilla", true)]
        [InlineData(false, "", "ReworkMode = AddVariant", "ArtiRework_IonGlide", "IonGlideState", true)]
        [InlineData(false, "BlastStuns = false", "", "MageBodyFlyUp", "IonGlideState", false)]
        public void TakeoffAndLandingBlastHitTheEnemiesNearEachPoint(bool vanilla, string ion, string general, string skill, string state, bool stuns)
        {
            var output = Run(vanilla, ion, general, "--skill", "special=" + skill, "--aim", "0,-0.3,1", "--seconds", "0.8",
                "--enemy", "0,0,3:1000", "--enemy", "0,0,20:1000", "--enemy", "10,0,0:1000");
            Assert.Contains("Ion Glide usa estado: " + state, output);
            var type = stuns ? "Stun1s/Special" : "Generic/Special";
            // 4.5 × 12 damage at takeoff on Enemy1, at landing (after the 0.25 s grace) on Enemy2; Enemy3 is out of both radii.
            Assert.Matches(@"t=0\.02 damage victim=Enemy1 amount=54 .*type=" + type, output);
            var landing = Regex.Match(output, @"t=([\d.]+) damage victim=Enemy2 amount=54 .*type=" + type);
            Assert.True(landing.Success && double.Parse(landing.Groups[1].Value, CultureInfo.InvariantCulture) > 0.3, output);
            Assert.DoesNotContain("victim=Enemy3", output);
            Assert.Contains("enemy Enemy1 health=946/1000 buffs=[] frozen=False stunned=" + stuns, output);
            Assert.Contains("enemy Enemy2 health=946/1000 buffs=[] frozen=False stunned=" + stuns, output);
            // Launched at 42 m/s toward the aim bent up to 0.25 upward; the landing ends on the ground.
            var launch = Vel(output, "0.04");
            Assert.Equal(10.5, launch[1], 2);
            Assert.Equal(42.0, Len(launch), 1);
            Assert.Contains("player pos=(0.00, 0.00, 14.49) vel=(0.00, 0.00, 0.00)", output);
        }

        /// <summary>Speed after 10 glide steps (0.2 s): drag, dive acceleration and climb penalty by the aim's
        /// vertical part, capped at MaxSpeed. The sink (scaled gravity, or bled off diving) is taken out.</summary>
        [Theory]
        [InlineData("0,0.6,0.8", "GravityScale = 0", 42 - 0.2 * (1.5 + 0.6 * 5))]
        [InlineData("0,0,1", "GravityScale = 0", 42 - 0.2 * 1.5)]
        [InlineData("0,0.3,1", "", 42 - 0.2 * (1.5 + 0.28735 * 5))]
        [InlineData("0,-0.3,1", "DiveAcceleration = 20", 42 + 0.2 * (0.28735 * 20 - 1.5))]
        [InlineData("0,-0.3,1", "DiveAcceleration = 20\nMaxSpeed = 42.1", 42.1)]
        public void GlideSpeedFollowsDragDiveClimbAndCap(string aim, string ion, double expected)
        {
            var output = Run(true, ion, "", "--skill", "special=MageBodyFlyUp", "--aim", aim, "--seconds", "0.3");
            var a = aim.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            var scale = ion.Contains("GravityScale = 0") ? 0 : 0.35;
            var sink = a[1] / Len(a) < -0.2 ? 0 : 10 * Dt * G * scale;
            var v = Vel(output, "0.24");
            Assert.InRange(Len(new[] { v[0], v[1] + sink, v[2] }), expected - 0.02, expected + 0.02);
        }

        /// <summary>Aiming 17° up, the glide keeps its heading near the aim for a second while only the scaled
        /// gravity's sink pulls it down, so it is still climbing.</summary>
        [Fact]
        public void GlideKeepsHeadingUnderScaledGravity()
        {
            var output = Run(false, "", "", "--skill", "special=MageBodyFlyUp", "--aim", "0,0.3,1", "--seconds", "1.1");
            var v = Vel(output, "1.04");
            var heading = Math.Atan2(v[1] + 50 * Dt * G * 0.35, v[2]) * 180 / Math.PI;
            Assert.InRange(heading, Math.Atan2(0.3, 1) * 180 / Math.PI - 5, Math.Atan2(0.3, 1) * 180 / Math.PI + 1);
            Assert.True(v[1] > 0, output);
        }

        /// <summary>After the glide ends the Mage falls freely: horizontal speed kept, full gravity.</summary>
        [Theory]
        [InlineData(true, "", "", false)]
        [InlineData(false, "", "--press-again-at 0.5", true)]
        [InlineData(true, "", "--press-again-at 0.5", true)]
        [InlineData(true, "SpecialKeyCancelsGlide = false", "--press-again-at 0.5", false)]
        [InlineData(false, "", "--press-again-at 0.2", false)]
        [InlineData(false, "JumpCancelsGlide = true", "--jump-at 0.5", true)]
        [InlineData(true, "", "--jump-at 0.5", false)]
        [InlineData(false, "MaxGlideTime = 0.5", "", true)]
        [InlineData(true, "MinSpeed = 41", "", true)]
        public void GlideEndsOnCancelTimeOrLowSpeed(bool vanilla, string ion, string extra, bool ended)
        {
            var args = new[] { "--skill", "special=MageBodyFlyUp", "--aim", "0,0.3,1", "--seconds", "1.1" }
                .Concat(extra.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToArray();
            var output = Run(vanilla, ion, "", args);
            double[] a = Vel(output, "0.84"), b = Vel(output, "1.04");
            bool ballistic = Math.Abs(a[2] - b[2]) < 0.01 && Math.Abs(a[1] - b[1] - 10 * Dt * G) < 0.02;
            Assert.Equal(ended, ballistic);
        }
    }
}
