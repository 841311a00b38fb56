/*
 * Checks what the plug-in builds at load by running the test host for a moment with a written
 * config, then reading the logged skill variants and token texts. The host's callback receives the
 * stub game assembly, which some tests keep so they can read the projectile and buff catalogs by
 * reflection after the run. Others use it to remove game assets or add a load handler first. The
 * theories vary the mode, the language and which content can be built, and check which variants
 * and texts appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace ArtificerRework.Tests
{
    public class SkillSetupTests
    {
        /// <summary>
        /// The config always opens with the General section at version 1.3.0, so keys at the start
        /// of cfg land in General. An empty cfg leaves every other setting at its default. The
        /// language defaults to es-419.
        /// </summary>
        private static string RunWith(string cfg, Action<Assembly> before = null, string lang = "es-419")
        {
            var dir = Host.NewConfigDir();
            File.WriteAllText(Host.CfgPath(dir), "[0. General]\nConfigVersion = 1.3.0\n" + cfg);
            return Host.Run(new[] { "--config", dir, "--families", lang, "--seconds", "0.02" }, before);
        }

        /// <summary>Each "ArtiRework_" projectile of the fresh game's catalog: its name, its place and its controller.</summary>
        private static (string name, int index, object pc)[] OurProjectiles(Assembly stubs)
        {
            var catalog = stubs.GetType("RoR2.ProjectileCatalog");
            var pcType = stubs.GetType("RoR2.Projectile.ProjectileController");
            // The position i in the catalog is the true index; each prefab's ProjectileController
            // is fetched through GetComponent(Type), and only names starting with "ArtiRework_"
            // are kept.
            return Enumerable.Range(0, (int)catalog.GetProperty("projectilePrefabCount").GetValue(null)).Select(i =>
            {
                var go = catalog.GetMethod("GetProjectilePrefab").Invoke(null, new object[] { i });
                var pc = go.GetType().GetMethod("GetComponent", new[] { typeof(Type) }).Invoke(go, new object[] { pcType });
                return (name: (string)go.GetType().GetProperty("name").GetValue(go), index: i, pc);
            }).Where(p => p.name.StartsWith("ArtiRework_")).ToArray();
        }

        /// <summary>
        /// Reads the index the controller holds, which the tests compare with the prefab's position
        /// in the catalog.
        /// </summary>
        private static int CatalogIndex(object pc) => (int)pc.GetType().GetField("catalogIndex").GetValue(pc);

        [Fact]
        public void LoadSetsUpTheFamiliesTextsIconsAndCatalogIndices()
        {
            Assembly stubs = null;
            // The callback only keeps the stub assembly, so the catalogs can be read after the
            // run.
            var output = RunWith("", s => stubs = s);
            Assert.DoesNotContain("[Error", output);
            // Replace (default): Chain Bolt and Glacial Storm in place, Frost Bolt and Fireball new, Tectonic in place.
            Assert.Contains("variant MageBodyFireLightningBolt state=FireChainBoltVanilla catalog=True machine=Weapon", output);
            Assert.Contains("variant ArtiRework_FrostBolt state=FireFrostBolt catalog=True machine=Weapon", output);
            Assert.Contains("variant ArtiRework_Fireball state=ChargeFireballVanilla catalog=True machine=Weapon", output);
            Assert.Contains("variant MageBodyWall state=ChargeFrostPillarVanilla catalog=True machine=Weapon", output);
            Assert.Contains("variant MageBodyTectonicBlast state=ChargeTectonicVanilla catalog=True machine=Weapon", output);
            Assert.Contains("variant MageBodyFlamethrower state=Flamethrower catalog=True machine=Weapon agile=True", output);
            Assert.Contains("variant MageBodyFlyUp state=FlyUpState catalog=True machine=Body", output);
            // Every variant line, ours or the game's, must report catalog=True.
            Assert.DoesNotContain("catalog=False", output);
            // Every token a mod's SkillDef names resolves in English and Spanish (the game's own descriptions aside); the numbers come from the config.
            foreach (Match m in Regex.Matches(output, @"^    (\S+(?<!_DESCRIPTION)) en=""(.*)"" es-419=""(.*)""$", RegexOptions.Multiline))
            {
                // Group 1 is the token, groups 2 and 3 its English and Spanish text. A text equal
                // to its token counts as unresolved. The lookbehind skips tokens ending in
                // _DESCRIPTION.
                Assert.NotEqual(m.Groups[1].Value, m.Groups[2].Value);
                Assert.NotEqual(m.Groups[1].Value, m.Groups[3].Value);
            }
            Assert.Contains("ARTIREWORK_FROSTBOLT_NAME en=\"Frost Bolt\" es-419=\"Rayo de Escarcha\"", output);
            Assert.Matches("ARTIREWORK_FROSTBOLT_DESC en=\".*200% damage.*5 charges.*\" es-419=\".*200% de daño.*5 cargas.*\"", output);
            Assert.Matches("KEYWORD_ARTIREWORK_FROSTBITE en=\".*4s.*5 stacks.*2s.*150% damage.*2.5m.*\" es-419=\".*Con 5 stacks.*\"", output);
            // The description must open with the Agile keyword, matching agile=True on the
            // Flamethrower variant line.
            Assert.Matches("ARTIREWORK_FLAMETHROWER_DESC en=\"<style=cIsUtility>Agile</style>.*2200% damage", output);
            // At load: each of our projectiles holds its own catalog index; Frostbite took Slow60's icon, Ember OnFire's.
            Assert.Matches(@"ProjectileFix: catálogo=\d+ proyectiles, nuestros=[1-9]\d*, índices corregidos=0\.", output);
            Assert.All(OurProjectiles(stubs), p => Assert.Equal(p.index, CatalogIndex(p.pc)));
            var buffCatalog = stubs.GetType("RoR2.BuffCatalog");
            // Maps each buff's name to its icon sprite's name, or to null when it has none;
            // ToDictionary throws if two buffs share a name.
            var icons = Enumerable.Range(0, (int)buffCatalog.GetProperty("buffCount").GetValue(null))
                .Select(i => buffCatalog.GetMethod("GetBuffDef").Invoke(null, new[] { Enum.ToObject(stubs.GetType("RoR2.BuffIndex"), i) }))
                .ToDictionary(b => (string)b.GetType().GetProperty("name").GetValue(b),
                    b => b.GetType().GetField("iconSprite").GetValue(b) is { } icon ? (string)icon.GetType().GetProperty("name").GetValue(icon) : null);
            Assert.Equal("texBuffOnFireIcon", icons["bdArtiReworkEmber"]);
            Assert.Equal("texBuffSlow60Icon", icons["bdArtiReworkFrostbite"]);
        }

        /// <summary>
        /// Replace with vanilla states swaps our skills into the game's own entries under "Vanilla"
        /// states and our texts, and the game's Plasma Bolt token disappears. AddVariant without
        /// them leaves the game's skills and texts as they are and adds ArtiRework_ variants, so no
        /// "Vanilla" state shows up at all.
        /// </summary>
        [Theory]
        [InlineData("Replace", "true", new[] {
            "variant MageBodyFireLightningBolt state=FireChainBoltVanilla", "ARTIREWORK_CHAINBOLT_NAME en=\"Chain Bolt\" es-ES=\"Rayo Encadenado\"",
            "variant MageBodyWall state=ChargeFrostPillarVanilla", "variant MageBodyFlyUp state=IonGlideVanilla catalog=True machine=Body agile=True",
            "ARTIREWORK_IONGLIDE_NAME en=\"Ion Glide\" es-ES=\"Planeo Iónico\"" },
            new[] { "variant ArtiRework_ChainBolt", "variant ArtiRework_GlacialPillar", "variant ArtiRework_IonGlide", "MAGE_PRIMARY_LIGHTNING_NAME" })]
        [InlineData("AddVariant", "false", new[] {
            "variant MageBodyFireLightningBolt state=FireLightningBolt", "MAGE_PRIMARY_LIGHTNING_NAME en=\"Plasma Bolt\"",
            "variant ArtiRework_ChainBolt state=FireChainBolt catalog=True", "variant MageBodyWall state=ThrowIcebomb",
            "variant ArtiRework_GlacialPillar state=FireFrostPillar catalog=True", "variant MageBodyFlyUp state=FlyUpState",
            "variant ArtiRework_IonGlide state=IonGlideState catalog=True machine=Body agile=True",
            "variant MageBodyTectonicBlast state=ChargeTectonicBlast catalog=True", "variant ArtiRework_Fireball state=ChargeFireball catalog=True" },
            new[] { "Vanilla catalog=" })]
        public void ModeReplacesInPlaceOrAddsVariantsAndVanillaStatesFollowTheSetting(string mode, string vanillaStates, string[] shown, string[] absent)
        {
            // Both keys follow the General header that RunWith writes; Ion Glide is then enabled
            // in its own section. The texts are checked in es-ES.
            var output = RunWith($"ReworkMode = {mode}\nUseVanillaAnimationStates = {vanillaStates}\n[6. Special - Ion Glide]\nEnabled = true\n", lang: "es-ES");
            Assert.DoesNotContain("[Error", output);
            foreach (var s in shown) Assert.Contains(s, output);
            foreach (var s in absent) Assert.DoesNotContain(s, output);
        }
    
        /// <summary>
        /// Row one disables Frost Pillar in the config. Row two removes the Snapfreeze pillar
        /// prefab, so Glacial Pillar cannot be built. Row three also removes the Tectonic Blast
        /// skill asset, which makes the plug-in add its own variant. Snapfreeze must keep its
        /// ThrowIcebomb state and English name every time.
        /// </summary>
        [Theory]
        [InlineData("[4. Utility - Frost Pillar]\nEnabled = false\n", null, "Tectonic Blast: rework aplicado a 'MageBodyTectonicBlast'")]
        [InlineData("", "RoR2/Base/Mage/MageIcewallPillarProjectile.prefab", "Pilar Glacial: no se pudo cargar el pilar de Snapfreeze; la skill queda desactivada.")]
        [InlineData("[4. Utility - Frost Pillar]\nEnabled = false\n", "RoR2/DLC2/Mage/MageBodyTectonicBlast.asset", "Tectonic Blast vanilla todavía no localizada; creo una variante propia")]
        public void UnbuiltContentLeavesTheGameSkillAloneAndTectonicFallsBackToAVariant(string cfg, string removed, string logged)
        {
            // Without a removed path no callback is passed; otherwise the stub GameContent.Remove
            // gets a one-element array of asset paths.
            var output = RunWith(cfg, removed == null ? null
                : stubs => stubs.GetType("RoR2.GameContent").GetMethod("Remove").Invoke(null, new object[] { new[] { removed } }));
            Assert.DoesNotContain("[Error", output);
            Assert.Contains(logged, output);
            Assert.Contains("variant MageBodyWall state=ThrowIcebomb", output);
            Assert.Contains("MAGE_UTILITY_ICE_NAME en=\"Snapfreeze\"", output);
            Assert.DoesNotContain("ArtiRework_GlacialPillar", output);
            // Our Tectonic variant must appear exactly when its asset was removed; a null path
            // compares as false.
            Assert.Equal(removed?.EndsWith("TectonicBlast.asset") == true,
                output.Contains("variant ArtiRework_TectonicBlast state=ChargeTectonicVanilla catalog=True machine=Weapon"));
        }

        [Fact]
        public void StaleCatalogIndicesOfOurProjectilesAreCorrectedAtLoad()
        {
            Assembly stubs = null;
            var output = RunWith("", s =>
            {
                stubs = s;
                // The game's load event reaches this handler before the plug-in's: every index of ours goes stale.
                s.GetType("RoR2.RoR2Application").GetEvent("onLoad").AddEventHandler(null, (Action)(() =>
                {
                    // Shifts every index of ours up by one, so the plug-in finds all of them wrong
                    // when its own load handler runs.
                    foreach (var p in OurProjectiles(s)) p.pc.GetType().GetField("catalogIndex").SetValue(p.pc, p.index + 1);
                }));
            });
            var ours = OurProjectiles(stubs);
            // ours[^1] is the last projectile of ours; its log line gives the stale value, a word
            // in parentheses and the corrected position.
            Assert.Matches($@"ProjectileFix: '{ours[^1].name}' tenía catalogIndex={ours[^1].index + 1} \(\w+\); corregido a {ours[^1].index}\.", output);
            // Every projectile of ours was stale, so the corrected count equals their number.
            Assert.Contains($"nuestros={ours.Length}, índices corregidos={ours.Length}.", output);
            Assert.All(ours, p => Assert.Equal(p.index, CatalogIndex(p.pc)));
        }
    }
}
