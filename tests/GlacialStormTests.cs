using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ArtificerRework.Tests
{
    public class GlacialStormTests
    {
        // The aim (0,-0.1,1) from the Artificer's aim origin 1.5 up meets the floor at (0,0,15).
        private static string Run(string settings, string hold, float seconds, params string[] enemies)
        {
            var dir = Host.NewConfigDir();
            // ConfigVersion keeps the migration from resetting the settings to the mod's defaults.
            File.WriteAllText(Host.CfgPath(dir), "[0. General]\nConfigVersion = 1.3.0\n" + settings);
            var args = new[] { "--config", dir, "--press", "utility", "--hold", hold, "--aim", "0,-0.1,1",
                "--seconds", seconds.ToString(CultureInfo.InvariantCulture) }.ToList();
            foreach (var e in enemies) args.AddRange(new[] { "--enemy", e });
            return Host.Run(args.ToArray());
        }

        private static float Time(string output, string pattern) =>
            float.Parse(Regex.Match(output, @"t=([\d.]+) " + pattern).Groups[1].Value, CultureInfo.InvariantCulture);

        [Theory]
        [InlineData("true", "ChargeFrostPillarVanilla", "38.24")]   // the tap's charge lerps 300% toward 500%
        [InlineData("false", "FireFrostPillar", "36")]              // own state: charge 0, 300%
        public void TapRaisesPillarBurstRingAndStormThatLastTheirDuration(string vanillaStates, string state, string burst)
        {
            var output = Run("UseVanillaAnimationStates = " + vanillaStates + "\n", "0.1", 8.4f, "0,0,16:1000", "0,0,40");
            Assert.DoesNotContain("[Error", output);
            Assert.Contains("Pilar Glacial usa estado: " + state, output);
            Assert.Contains("projectile ArtiRework_GlacialPillar(Clone) at (0.00, 0.00, 15.00)", output);
            Assert.Contains($"damage victim=Enemy1 amount={burst} attacker=MageBody(Clone) inflictor=ArtiRework_GlacialPillar(Clone) type=Freeze2s/Utility", output);
            Assert.Contains("enemy Enemy1 buffs=[] frozen=True", output);
            Assert.Equal(6, Regex.Matches(output, @"projectile ArtiRework_RingPillar\(Clone\) at").Count);
            Assert.Contains("damage victim=Enemy1 amount=3 attacker=MageBody(Clone) inflictor=ArtiRework_SnowZone(Clone)", output);
            Assert.DoesNotContain("victim=Enemy2", output);
            // PillarDuration 8 s, longer than the vanilla pillar's own lifetime.
            float raised = Time(output, @"projectile ArtiRework_GlacialPillar\(Clone\) at");
            Assert.InRange(Time(output, @"projectile ArtiRework_GlacialPillar\(Clone\) gone") - raised, 7.95f, 8.05f);
            Assert.InRange(Time(output, @"projectile ArtiRework_RingPillar\(Clone\) gone") - raised, 7.95f, 8.1f);
        }

        // Enemy1 at the aimed point, Enemy2 11 m from it, Enemy3 16 m. The storm is 8 m at charge 0
        // and 14 m at full charge; the burst grows from 7 m to the storm's radius; the ring stands
        // at 0.92 of the storm's radius.
        [Theory]
        [InlineData("", "0.1", "38.24", "7.88", false, 0.2f)]
        [InlineData("", "2", "60", "12.88", true, 1.6f)]
        [InlineData("[4. Utility - Frost Pillar]\nMaxHoldTime = 0.5\n", "3", "60", "12.88", true, 0.6f)]   // forced throw, full charge
        public void ChargeSetsBurstDamageAndStormRadius(string settings, string hold, string burst, string ringX, bool elevenMetresHit, float thrownBy)
        {
            var output = Run(settings, hold, 2.2f, "0,0,15:1000", "0,0,26:1000", "0,0,31");
            Assert.InRange(Time(output, @"projectile ArtiRework_GlacialPillar\(Clone\) at"), 0f, thrownBy);
            Assert.Contains($"damage victim=Enemy1 amount={burst} attacker=MageBody(Clone) inflictor=ArtiRework_GlacialPillar(Clone)", output);
            Assert.Contains($"projectile ArtiRework_RingPillar(Clone) at ({ringX}, 0.00, 15.00)", output);
            Assert.Equal(elevenMetresHit, output.Contains($"damage victim=Enemy2 amount={burst} attacker=MageBody(Clone) inflictor=ArtiRework_GlacialPillar(Clone)"));
            Assert.Equal(elevenMetresHit, output.Contains("damage victim=Enemy2 amount=3 attacker=MageBody(Clone) inflictor=ArtiRework_SnowZone(Clone)"));
            Assert.DoesNotContain("victim=Enemy3", output);
        }

        [Fact]
        public void SnowSlowsThenFreezesAndRefreezesAfterTheCooldownOrSlowsHardWhatCannotFreeze()
        {
            // Both 8 m from the pillar: inside the storm, outside the burst. The storm ticks at
            // 0.68, 1.18, ... (0.5 s, 1 s, ... inside); freeze 2 s, refreeze 1.8 s after thawing.
            var output = Run("[4. Utility - Frost Pillar]\nRefreezeCooldown = 1.8\n", "0.1", 7f, "0,0,23:1000", "0,0,7:5000:TitanBody");
            string[] Lines(string enemy) => output.Split('\n').Select(l => l.TrimEnd('\r'))
                .Where(l => l.StartsWith("t=") && l.Contains(" enemy " + enemy + " ")).ToArray();
            Assert.Equal(new[]
            {
                "t=1.18 enemy Enemy1 buffs=[bdSlow60 x1] frozen=False",
                "t=2.68 enemy Enemy1 buffs=[bdSlow60 x1] frozen=True",
                "t=4.70 enemy Enemy1 buffs=[bdSlow60 x1] frozen=False",
                "t=6.68 enemy Enemy1 buffs=[bdSlow60 x1] frozen=True",
            }, Lines("Enemy1"));
            Assert.Equal(new[]
            {
                "t=1.18 enemy Enemy2 buffs=[bdSlow60 x1] frozen=False",
                "t=2.68 enemy Enemy2 buffs=[bdSlow60 x1, bdSlow80 x1] frozen=False",
            }, Lines("Enemy2"));
        }
    }
}
