using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ArtificerRework.Tests
{
    public class ChainBoltTests
    {
        private const string EscKey = "RoR2/Base/Mage/EntityStates.Mage.Weapon.FireLightningBolt.asset";

        /// <summary>Runs the example with Chain Bolt on the primary slot and these Chain Bolt settings; returns its output.</summary>
        private static string Run(string general, string chain, string[] args, string[] removeContent = null)
        {
            var dir = Host.NewConfigDir();
            File.WriteAllText(Host.CfgPath(dir), "[0. General]\nConfigVersion = 1.3.0\n" + general +
                "\n[1. Primary - Chain Bolt]\n" + chain + "\n");
            var output = Host.Run(new[] { "--config", dir, "--skill", "primary=MageBodyFireLightningBolt", "--press", "primary" }
                .Concat(args).ToArray(), removeContent == null ? null : stubs =>
                stubs.GetType("RoR2.GameContent").GetMethod("Remove").Invoke(null, new object[] { removeContent }));
            Assert.DoesNotContain("[Error", output);
            return output;
        }

        /// <summary>The hits each enemy took, as "Enemy1=33.6 Enemy2=16.8" sorted by enemy, in the order each took them.</summary>
        private static string Hits(string output) => string.Join(" ",
            Regex.Matches(output, @"damage victim=(\w+) amount=([\d.]+)").Select(m => (victim: m.Groups[1].Value, amount: m.Groups[2].Value))
                .OrderBy(h => h.victim, System.StringComparer.Ordinal).Select(h => h.victim + "=" + h.amount));

        private static string[] Enemies(params string[] at) => at.SelectMany(e => new[] { "--enemy", e + ":1000" }).ToArray();

        [Theory]
        [InlineData("UseVanillaAnimationStates = true", false, "FireChainBoltVanilla", 3)]
        [InlineData("UseVanillaAnimationStates = false", false, "FireChainBolt", 2)]
        [InlineData("UseVanillaAnimationStates = true", true, "FireChainBolt", 2)]
        public void HeldPrimaryCastsChainBoltsThatSplashAndArcToTheEnemiesInRange(string general, bool removeEsc, string state, int casts)
        {
            // Damage 2 = 24 per bolt at level 1; arcs of half that; Enemy3 is 10 m off the target, Enemy4 20 m.
            var output = Run(general, "Damage = 2\nArcDamageMultiplier = 0.5",
                Enemies("0,0,20", "5,0,20", "0,0,30", "0,0,40").Concat(new[] { "--aim", "0,0,1", "--hold", "0.6", "--seconds", "1.2" }).ToArray(),
                removeEsc ? new[] { EscKey } : null);
            Assert.Contains("Chain Bolt usa estado: " + state + "\n", output);
            Assert.Equal(casts, Regex.Matches(output, @"damage victim=Enemy1 amount=24 .*inflictor=ArtiRework_ChainBoltProjectile\(Clone\)").Count);
            // Each bolt arcs to the two enemies within 13 m of the one it hit; the one 20 m off is never struck.
            Assert.Equal(casts * 2, Regex.Matches(output, @"damage victim=Enemy[23] amount=12 .*inflictor=MageBody").Count);
            Assert.DoesNotContain("victim=Enemy4", output);
        }

        // Enemy1 is hit; Enemy2 and Enemy3 are the two nearest to it (ArcsFromImpact = 2), Enemy4 is in range but third.
        // Range 13 m (+2 m per 10 levels), one bounce per 10 levels; arcs 0.5 and each bounce 0.5 of the one before.
        [Theory]
        [InlineData(1, "Enemy1=33.6 Enemy2=16.8 Enemy3=16.8")]
        [InlineData(10, "Enemy1=94.08 Enemy2=47.04 Enemy3=47.04 Enemy4=23.52 Enemy6=23.52")]
        [InlineData(20, "Enemy1=161.28 Enemy2=80.64 Enemy3=80.64 Enemy4=40.32 Enemy5=20.16 Enemy6=40.32 Enemy7=20.16")]
        public void ArcsBounceByLevelWithinTheRangeAndStrikeNobodyTwice(int level, string hits)
        {
            var output = Run("", "ArcsFromImpact = 2\nArcDamageMultiplier = 0.5\nBounceDamageMultiplier = 0.5",
                Enemies("0,0,20", "5,0,20", "-7,0,20", "0,0,31", "0,0,41", "16,0,20", "16,0,34")
                    .Concat(new[] { "--level", level.ToString(), "--aim", "0,0,1", "--seconds", "0.4" }).ToArray());
            Assert.Equal(hits, Hits(output));
        }

        // Enemy2 stands 2 m beside the target: the splash takes it with the bolt's damage, else an arc does.
        [Theory]
        [InlineData("3", "Enemy1=33.6 Enemy2=33.6 Enemy3=16.8", "ArtiRework_ChainBoltProjectile")]
        [InlineData("0", "Enemy1=33.6 Enemy2=16.8 Enemy3=16.8", "MageBody")]
        public void WithoutSplashTheHitEnemyTakesOneHitAndArcsStartFromIt(string radius, string hits, string targetInflictor)
        {
            var output = Run("", "SplashRadius = " + radius + "\nArcDamageMultiplier = 0.5",
                Enemies("0,0,20", "2,0,21", "0,0,30").Concat(new[] { "--aim", "0,0,1", "--seconds", "0.4" }).ToArray());
            Assert.Equal(hits, Hits(output));
            Assert.Matches(@"damage victim=Enemy1 .*inflictor=" + targetInflictor + @"\(Clone\)", output);
        }

        // The bolt hits the floor about 5 m ahead: Enemy1 and Enemy2 are within 13 m of the impact, Enemy3 just
        // past it. With Enemy4 in the splash the arcs start from it (Enemy3 is 12.7 m off it) whatever the setting.
        [Theory]
        [InlineData("false", "", "")]
        [InlineData("true", "", "Enemy1=33.6 Enemy2=33.6")]
        [InlineData("false", "2,0,7", "Enemy1=33.6 Enemy2=33.6 Enemy3=33.6 Enemy4=33.6")]
        public void AFloorHitChainsOnlyWithArcsOnWorldHitOrASplashVictim(string onWorld, string nearImpact, string hits)
        {
            var enemies = new[] { "0,0,12", "5,0,16", "0,0,19.5" }.Concat(nearImpact == "" ? new string[0] : new[] { nearImpact }).ToArray();
            var output = Run("", "ArcsOnWorldHit = " + onWorld,
                Enemies(enemies).Concat(new[] { "--aim", "0,-1,4", "--seconds", "0.4" }).ToArray());
            Assert.Equal(hits, Hits(output));
        }
    }
}
