/*
 * These tests run the host for one short step against a new config folder, then read back both the
 * log and the written .cfg file. They check four cases. A first start writes every key at its
 * default, under its description, and stamps the version. A run with the same version leaves the
 * user's edits in the file untouched. A value that cannot be parsed falls back to the default and
 * logs the loader's warning. A missing or older version either resets values to the mod's defaults
 * or keeps them, depending on KeepCustomValuesOnUpdate, and in both cases keys and sections no
 * longer defined are dropped.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ArtificerRework.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// 0.02 s is one step of the stub's default fixed time step, enough for these tests, which
        /// only check start-up output and the file.
        /// </summary>
        private static string Run(string dir) => Host.Run("--config", dir, "--seconds", "0.02");

        [Fact]
        public void FirstStartWritesEveryDefaultWithItsDescriptionAndStampsTheVersion()
        {
            var dir = Host.NewConfigDir();
            var output = Run(dir);
            var cfg = File.ReadAllText(Host.CfgPath(dir));
            Assert.DoesNotContain("[Error", output);
            // A missing file is handled like one from before 1.3.0; with nothing stored in it, the
            // count of values reset to default is 0.
            Assert.Contains("Config: actualizado de una versión anterior a 1.3.0; 0 valores volvieron a los del mod.", output);
            foreach (var section in new[] { "0. General", "1. Primary - Chain Bolt", "1b. Primary - Frost Bolt", "2. Secondary - Fireball",
                         "3. Utility - Tectonic Blast", "4. Utility - Frost Pillar", "5. Special - Flamethrower", "6. Special - Ion Glide" })
                Assert.Contains($"[{section}]\n", cfg);
            // Every key of Cfg.Init: 130 at their default, each under its description, and the stamped version.
            Assert.Equal(131, Regex.Matches(cfg, @"^\w+ = ", RegexOptions.Multiline).Count);
            // The backreference \1 requires the key's written value to equal its "Default value"
            // line, so only keys still at their default are counted.
            Assert.Equal(130, Regex.Matches(cfg, @"^## .+\n# Setting type: \w+\n# Default value: (.*)\n\w+ = \1\n", RegexOptions.Multiline).Count);
            // ConfigVersion is the 131st key: its default is empty while its value is 1.3.0, so
            // the backreference match above leaves it out.
            Assert.Contains("# Default value: \nConfigVersion = 1.3.0\n", cfg);
            Assert.Contains("## Daño del impacto directo (vanilla 2.8 = 280%).\n# Setting type: Single\n# Default value: 2.8\nDamage = 2.8\n", cfg);
        }

        [Fact]
        public void SameVersionKeepsTheUsersEditsAndRewritesNothing()
        {
            var dir = Host.NewConfigDir();
            Run(dir);
            var path = Host.CfgPath(dir);
            // Both values are changed by plain text replacement, with ConfigVersion kept at the
            // current 1.3.0.
            var edited = File.ReadAllText(path).Replace("ReworkMode = Replace", "ReworkMode = AddVariant").Replace("Damage = 2.8", "Damage = 5");
            File.WriteAllText(path, edited);
            var output = Run(dir);
            Assert.DoesNotContain("Config: actualizado", output);
            // The edited ReworkMode takes effect, which shows the edited file was read rather than
            // reset.
            Assert.Contains("ArtiRework_ChainBolt: agregada como variante nueva.", output);
            // Exact equality of the whole text means nothing was restored or reformatted on a
            // same-version start.
            Assert.Equal(edited, File.ReadAllText(path));
        }

        [Fact]
        public void MalformedValueLeavesTheDefaultWithTheLoadersWarning()
        {
            var dir = Host.NewConfigDir();
            // The file holds only the version and one value that is not a number; every other key
            // is missing.
            File.WriteAllText(Host.CfgPath(dir), "[0. General]\nConfigVersion = 1.3.0\n[1. Primary - Chain Bolt]\nDamage = lots\n");
            var output = Host.Run("--config", dir, "--families", "en", "--seconds", "0.02");
            Assert.Contains("[Warning:   BepInEx] Config value of setting \"1. Primary - Chain Bolt.Damage\" could not be parsed", output);
            Assert.DoesNotContain("[Error", output);
            // The description shows 280%, the default 2.8 as a percent, not a value taken from
            // "lots".
            Assert.Contains("bursts for <style=cIsDamage>280% damage</style>", output);
            // The bad value is overwritten with the default when the file is saved.
            Assert.Contains("\nDamage = 2.8\n", File.ReadAllText(Host.CfgPath(dir)));
        }

        [Theory]
        [InlineData("", "False", "Config: actualizado de una versión anterior a 1.3.0; 2 valores volvieron a los del mod.")]
        [InlineData("1.2.0", "True", "Config: actualizado de 1.2.0 a 1.3.0; se conservaron tus valores (KeepCustomValuesOnUpdate=true).")]
        public void OlderVersionResetsOrKeepsTheValuesAndDropsOrphans(string version, string keep, string logged)
        {
            var dir = Host.NewConfigDir();
            var path = Host.CfgPath(dir);
            // OldChainKey and the whole [9. Removed] section are keys the mod does not define, so
            // both rows expect them to be dropped.
            File.WriteAllText(path, $"[0. General]\nKeepCustomValuesOnUpdate = {keep}\nConfigVersion = {version}\nReworkMode = AddVariant\n" +
                "[1. Primary - Chain Bolt]\nDamage = 5\nOldChainKey = 7\n[1b. Primary - Frost Bolt]\nCharges = 5\n[9. Removed]\nGone = 1\n");
            var output = Run(dir);
            var cfg = File.ReadAllText(path);
            Assert.Contains(logged, output);
            Assert.Contains("\nConfigVersion = 1.3.0\n", cfg);
            // The keep setting itself survives in both rows.
            Assert.Contains($"\nKeepCustomValuesOnUpdate = {keep}\n", cfg);
            Assert.DoesNotContain("OldChainKey", cfg);
            Assert.DoesNotContain("Removed", cfg);
            Assert.Contains(keep == "True" ? "\nDamage = 5\n" : "\nDamage = 2.8\n", cfg);
            Assert.Contains(keep == "True" ? "\nReworkMode = AddVariant\n" : "\nReworkMode = Replace\n", cfg);
            // The ReworkMode actually used at run time follows the reset or kept value.
            Assert.Contains(keep == "True" ? "ArtiRework_ChainBolt: agregada como variante nueva." : "ArtiRework_ChainBolt: reemplazada en su lugar", output);
        }
    }
}
