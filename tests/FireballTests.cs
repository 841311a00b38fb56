using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ArtificerRework.Tests
{
    public class FireballTests
    {
        private const string Projectile = "inflictor=ArtiRework_FireballProjectile";
        private const string Patch = "inflictor=ArtiRework_FirePatch";

        /// <summary>Runs the example with the Fireball as secondary, pressed and held, with extra config lines for the General and Fireball sections.</summary>
        private static string Run(string general, string fireball, float hold, float seconds, string aim, params string[] enemies)
        {
            var dir = Host.NewConfigDir();
            File.WriteAllText(Host.CfgPath(dir), "[0. General]\nKeepCustomValuesOnUpdate = true\n" + general +
                "\n[2. Secondary - Fireball]\n" + fireball + "\n");
            var args = new List<string> { "--config", dir, "--skill", "secondary=ArtiRework_Fireball",
                "--press", "secondary", "--hold", hold.ToString(CultureInfo.InvariantCulture),
                "--seconds", seconds.ToString(CultureInfo.InvariantCulture), "--aim", aim };
            foreach (var e in enemies) { args.Add("--enemy"); args.Add(e); }
            return Host.Run(args.ToArray());
        }

        private static int Count(string output, string pattern) => Regex.Matches(output, pattern).Count;

        [Fact]
        public void TapAndFullChargeShowDamageRangeBiggerTickingPatchAndEmberOnTheDirectHit()
        {
            // Enemy1 takes the direct hit; Enemy2, 8 m aside, is out of the 7 m blast and of the
            // uncharged 6 m patch, but inside the fully charged one (6 m × 1.5).
            var tap = Run("", "", 0.1f, 1.5f, "0,0,1", "0,0,25:5000", "8,0,25:5000");
            var full = Run("", "", 2f, 8f, "0,0,1", "0,0,25:5000", "8,0,25:5000");
            Assert.DoesNotContain("[Error", full);
            Assert.Contains("Fireball usa estado: ChargeFireballVanilla", full);

            // 12 base damage: 3.5× at charge 0.07, 16× at full charge.
            Assert.Matches($@"damage victim=Enemy1 amount=52.5 .*{Projectile}", tap);
            Assert.Matches($@"t=2.32 damage victim=Enemy1 amount=192 .*{Projectile}", full);
            Assert.Equal(0, Count(full, $@"victim=Enemy2 amount=\S+ .*{Projectile}"));
            // The full-charge throw pushes the player back at RecoilSpeed.
            Assert.Contains("vel=(0.00, 0.00, -9.00)", full);

            // The patch ticks 50% of base damage (half of it at minimum charge) every 0.5 s for 5 s.
            Assert.Matches($@"damage victim=Enemy1 amount=3.21 .*{Patch}", tap);
            Assert.Equal(10, Count(full, $@"victim=Enemy1 amount=6 .*{Patch}"));
            Assert.Equal(0, Count(full, $@"t=7.8\d damage victim=Enemy1 .*{Patch}"));
            Assert.Equal(0, Count(tap, $@"victim=Enemy2 .*{Patch}"));
            Assert.Equal(10, Count(full, $@"victim=Enemy2 amount=6 .*{Patch}"));

            // Ember only on the directly hit enemy.
            Assert.Matches(@"enemy Enemy1 .*bdArtiReworkEmber x1", full);
            Assert.DoesNotMatch(@"enemy Enemy2 .*bdArtiReworkEmber", full);
        }

        [Theory]
        [InlineData("true", 1f, @"t=1.34 damage victim=Enemy1 amount=73.92 ")]   // release at charge 0.52
        [InlineData("false", 1f, @"t=1.34 damage victim=Enemy1 amount=73.92 ")]
        [InlineData("true", 8f, @"t=2.32 damage victim=Enemy1 amount=120 ")]     // Nano-Bomb charge throws at full charge
        [InlineData("false", 8f, @"t=3.32 damage victim=Enemy1 amount=120 ")]    // own charge throws at MaxHoldTime
        public void ChargeSetsDamageBetweenMinAndMaxAndAThrowComesByItself(string vanillaStates, float hold, string expected)
        {
            var output = Run("UseVanillaAnimationStates = " + vanillaStates, "MinDamage = 2\nMaxDamage = 10\nMaxHoldTime = 3",
                hold, 3.5f, "0,0,1", "0,0,25:5000");
            Assert.Matches(expected + ".*" + Projectile, output);
            Assert.Equal(1, Count(output, Projectile));
        }

        [Theory]
        [InlineData("FirePatchMaxChargeRadiusMult = 2\nFirePatchTickDamage = 1", "11,0,25:5000", 1, "12")] // 6 m × 2
        [InlineData("FirePatchMaxChargeRadiusMult = 0.5", "5,0,25:5000", 1, "6")]   // never below FirePatchRadius
        [InlineData("FirePatchEnabled = false", "5,0,25:5000", 0, "6")]
        public void PatchRadiusGrowsWithChargeBySetting(string settings, string enemy2, int ticks, string tick)
        {
            var output = Run("", settings, 2f, 3f, "0,0,1", "0,0,25:5000", enemy2);
            Assert.Equal(ticks, Count(output, $@"victim=Enemy2 amount={tick} .*{Patch}"));
            Assert.Equal(ticks, Count(output, $@"victim=Enemy1 amount={tick} .*{Patch}"));
        }

        [Theory]
        [InlineData("false", "0,0,1", "0,0,25:5000")]      // setting off: no Ember on the direct hit
        [InlineData("true", "0,-0.3,1", "0,0,9:5000")]     // the ground is hit, the blast reaches the enemy
        public void NoEmberWithoutADirectHitOrWithTheSettingOff(string ember, string aim, string enemy)
        {
            var output = Run("", "DirectHitAppliesEmber = " + ember, 0.1f, 1f, aim, enemy);
            Assert.Matches($@"victim=Enemy1 amount=52.5 .*{Projectile}", output);
            Assert.DoesNotContain("bdArtiReworkEmber", output);
        }

        [Theory]
        [InlineData("0", 1)]
        [InlineData("3", 0)]   // falls to the ground long before 80 m
        public void GravityScaleBendsTheFlight(string gravity, int hits)
        {
            var output = Run("", "GravityScale = " + gravity, 0.1f, 1.5f, "0,0,1", "0,0,80:5000");
            Assert.Equal(hits, Count(output, $@"victim=Enemy1 amount=52.5 .*{Projectile}"));
        }

        [Fact]
        public void WithoutTheNanoBombConfigurationsTheOwnStatesThrow()
        {
            var dir = Host.NewConfigDir();
            var output = Host.Run(new[] { "--config", dir, "--skill", "secondary=ArtiRework_Fireball", "--press", "secondary",
                "--hold", "1", "--seconds", "2", "--enemy", "0,0,25:5000" }, stubs =>
                stubs.GetType("RoR2.GameContent").GetMethod("Remove").Invoke(null,
                    new object[] { new[] { "RoR2/Base/Mage/EntityStates.Mage.Weapon.ThrowNovabomb.asset" } }));
            Assert.Contains("Fireball usa estado: ChargeFireball", output);
            Assert.DoesNotContain("Fireball usa estado: ChargeFireballVanilla", output);
            Assert.Matches($@"t=1.34 damage victim=Enemy1 amount=120 .*{Projectile}", output);
        }
    }
}
