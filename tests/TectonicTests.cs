using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace ArtificerRework.Tests
{
    public class TectonicTests
    {
        private const string Section = "[3. Utility - Tectonic Blast]\n";
        private const string Narrow = "ShardCount = 3\nSpreadAngle = 0\nVerticalSpread = 0\n";

        /// <summary>Runs the example with the player pressing the utility slot, with these settings and this game content taken out.</summary>
        private static string Run(string settings, string[] removed, params string[] args)
        {
            var dir = Host.NewConfigDir();
            File.WriteAllText(Host.CfgPath(dir), "[0. General]\nConfigVersion = 1.3.0\n" + settings);
            Action<Assembly> before = removed.Length == 0 ? null
                : stubs => stubs.GetType("RoR2.GameContent").GetMethod("Remove").Invoke(null, new object[] { removed });
            var output = Host.Run(new[] { "--config", dir, "--press", "utility", "--aim", "0,0,1" }.Concat(args).ToArray(), before);
            Assert.DoesNotContain("[Error", output);
            return output;
        }

        [Theory]
        [InlineData("true", "ChargeTectonicVanilla")]
        [InlineData("false", "ChargeTectonicBlast")]
        public void TapOnTheGroundFiresTheShardsOilsTheVictimAndPushesThePlayerBackAndUp(string vanillaStates, string state)
        {
            var output = Run("UseVanillaAnimationStates = " + vanillaStates + "\n" + Section + Narrow, new string[0],
                "--skill", "utility=MageBodyTectonicBlast", "--hold", "0.1", "--enemy", "0,0,15", "--seconds", "1");
            Assert.Contains($"rework aplicado a 'MageBodyTectonicBlast' (estado {state}", output);
            // ShardCount shards in all: in the game's states the centre one is the game's, the others the mod's.
            Assert.Equal(3, Regex.Matches(output, @"damage victim=Enemy1 amount=[\d.]+ attacker=MageBody\(Clone\) inflictor=ArtiRework_TectonicShard").Count);
            Assert.Contains("buffs=[bdOiled x1]", output);
            Assert.Matches(@"vel=\(0\.00, [1-7]\.\d\d, -18\.00\) grounded=False", output);
        }

        [Theory]
        [InlineData("0,0,0", "2", @"vel=\(-?0\.00, 7\.00, -18\.00\)")]      // ground: base push only, at least the upward minimum
        [InlineData("0,10,0", "2", @"vel=\(-?0\.00, -?0\.00, -44\.00\)")]  // air, full charge: base + charged bonus
        [InlineData("0,10,0", "0.1", @"vel=\(0\.00, -?0\.\d\d, -21\.64\)")] // air, tap: the bonus by the charge
        public void SelfKnockbackAddsTheChargedBonusOnlyInTheAir(string at, string hold, string velocity)
        {
            var output = Run("", new string[0], "--skill", "utility=MageBodyTectonicBlast", "--at", at, "--hold", hold, "--seconds", "1.2");
            Assert.Matches(velocity, output);
        }

        [Theory]
        [InlineData("0.1", false)]
        [InlineData("2", true)]
        public void ChargeStretchesTheShardsRangeToTheMaxMultiplier(string hold, bool hits)
        {
            var output = Run("UseVanillaAnimationStates = false\n" + Section + Narrow, new string[0],
                "--skill", "utility=MageBodyTectonicBlast", "--hold", hold,
                "--enemy", "-2,0,45", "--enemy", "-1,0,45", "--enemy", "0,0,45", "--enemy", "1,0,45", "--enemy", "2,0,45", "--seconds", "2");
            Assert.Equal(hits, output.Contains("damage victim="));
        }

        [Fact]
        public void WithoutTheGameSkillAFallbackVariantFiresWithItsOwnCooldown()
        {
            var output = Run(Section + Narrow + "FallbackCooldown = 1\n", new[] { "RoR2/DLC2/Mage/MageBodyTectonicBlast.asset" },
                "--skill", "utility=ArtiRework_TectonicBlast", "--hold", "0.1", "--press-again-at", "2", "--enemy", "0,0,15", "--seconds", "2.3");
            Assert.Contains("ArtiRework_TectonicBlast: agregada como variante nueva", output);
            Assert.Matches(@"t=0\.\d\d damage victim=Enemy1 .*inflictor=ArtiRework_TectonicShard", output);
            // Pressed again after the cooldown (Snapfreeze's is 12 s): it fires again and pushes the player back.
            Assert.Matches(@"t=2\.\d\d player pos=.* vel=\(0\.00, [1-7]\.\d\d, -18\.00\)", output);
            Assert.Contains("buffs=[bdOiled x1]", output);
        }

        [Theory]
        [InlineData("bdSlow80", false, "bdSlow80")]  // the configured name wins over a name with "oil"
        [InlineData("bdNoSuchBuff", false, "bdOiled")] // else any buff with "oil" in its name
        [InlineData("bdOiled", true, "bdSlow60")]    // else Slow60
        public void OilIsTheBuffByNameElseAnyOilBuffElseSlow60(string name, bool noOilBuff, string applied)
        {
            var output = Run(Section + Narrow + "OilBuffInternalName = " + name + "\n", noOilBuff ? new[] { "RoR2/DLC2/Chef/bdOiled.asset" } : new string[0],
                "--skill", "utility=MageBodyTectonicBlast", "--hold", "0.1", "--enemy", "0,0,15", "--seconds", "1");
            Assert.Contains($"buffs=[{applied} x1]", output);
        }
    }
}
