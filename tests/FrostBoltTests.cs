/*
 * Each test writes a config holding only the version and the Frost Bolt settings given. It then
 * runs the host with Frost Bolt in the primary slot, held for a set time at one or more enemies.
 * Damage lines are picked out of the output by victim and inflictor, and the final "enemy" line of
 * each target is read for its buffs and frozen state. Together the tests check stacking, shatter
 * at the configured count, the burst on a neighbour, freeze or slow by body, and stacks expiring
 * one at a time.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ArtificerRework.Tests
{
    public class FrostBoltTests
    {
        /// <summary>
        /// Burst damage names the caster's body as inflictor, unlike bolt hits, which name the
        /// projectile; this is how the two are told apart.
        /// </summary>
        private const string Burst = "inflictor=MageBody(Clone)";

        /// <summary>Holds the Frost Bolt on the enemy at 0,0,15 (and the other enemies given), with these Frost Bolt settings.</summary>
        private static string Fire(string settings, float hold, float seconds, params string[] enemies)
        {
            var dir = Host.NewConfigDir();
            // Writing the current version 1.3.0 keeps the given settings as written instead of
            // resetting them to defaults.
            File.WriteAllText(Host.CfgPath(dir), "[0. General]\nConfigVersion = 1.3.0\n[1b. Primary - Frost Bolt]\n" + settings);
            var args = new[] { "--config", dir, "--skill", "primary=ArtiRework_FrostBolt", "--press", "primary",
                "--hold", hold.ToString(System.Globalization.CultureInfo.InvariantCulture),
                "--seconds", seconds.ToString(System.Globalization.CultureInfo.InvariantCulture) };
            // Each enemy string is passed after its own --enemy flag.
            var output = Host.Run(args.Concat(enemies.SelectMany(e => new[] { "--enemy", e })).ToArray());
            Assert.DoesNotContain("[Error", output);
            // Any error or warning in the run fails the test, whatever the later checks say.
            Assert.DoesNotContain("[Warning", output);
            return output;
        }

        /// <summary>
        /// The space after the victim name keeps Enemy1 from also matching a name like Enemy10.
        /// </summary>
        private static string[] Lines(string output, string victim, string inflictor) =>
            output.Split('\n').Where(l => l.Contains("damage victim=" + victim + " ") && l.Contains(inflictor)).ToArray();

        /// <summary>
        /// Single throws unless exactly one final line exists for the enemy.
        /// </summary>
        private static string EnemyLine(string output, string name) => output.Split('\n').Single(l => l.StartsWith("enemy " + name + " "));

        [Theory]
        [InlineData(false, "FireFrostBolt")]
        [InlineData(true, "FireFrostBoltVanilla")]
        public void HeldBoltsStackSlowAndShatterIntoFreezeAndABurstOnTheNeighbour(bool vanillaState, string state)
        {
            // The second enemy stands 2 units beside the first, so it is reached only by the
            // shatter burst.
            var output = Fire("UseVanillaState = " + vanillaState + "\n", 3f, 2f, "0,0,15:1000", "2,0,15:1000");
            Assert.Contains("Frost Bolt usa estado: " + state + "\n", output);

            // Four bolts (24 = 12 × 2 each) stack, the fifth shatters: one burst of 18 (12 × 1.5) on both.
            var lines = output.Split('\n');
            int burst = System.Array.FindIndex(lines, l => l.StartsWith("t=1.26 damage victim=Enemy2 amount=18 ") && l.Contains(Burst));
            // FindIndex gives -1 when no such line exists, so this also proves the burst happened.
            Assert.True(burst > 0, output);
            // Only lines before the burst are counted, so these are the four bolts that built the
            // stacks.
            Assert.Equal(4, lines.Take(burst).Count(l => l.Contains("damage victim=Enemy1 amount=24 ") && l.Contains("inflictor=ArtiRework_FrostBoltProjectile")));
            // The inflictor filter "damage" matches every damage line, so Enemy2 takes exactly one
            // hit in total: the burst.
            Assert.Single(Lines(output, "Enemy2", "damage"));
            Assert.Single(Lines(output, "Enemy1", Burst));

            // The burst adds no stack; the bolt after the shatter starts again from one, and slows.
            Assert.Contains("buffs=[bdArtiReworkFrostbite x1, bdSlow50 x1] frozen=True", EnemyLine(output, "Enemy1"));
            Assert.Contains("buffs=[] frozen=False", EnemyLine(output, "Enemy2"));
        }

        [Theory]
        [InlineData("LemurianBody", "buffs=[] frozen=True")]
        [InlineData("TitanBody", "buffs=[bdSlow80 x1] frozen=False")]
        public void ShattersAtTheConfiguredStackCountAndFreezesOrSlowsEighty(string body, string after)
        {
            // Six bolts land (0.22 … 1.54 s); with three stacks to shatter, the 3rd and 6th shatter.
            var output = Fire("StacksToShatter = 3\nShatterFreezeDuration = 3\n", 3f, 2f, "0,0,15:1000:" + body);
            // Keeps the timestamp prefix up to the first space, e.g. "t=0.74".
            var bursts = Lines(output, "Enemy1", Burst).Select(l => l.Substring(0, l.IndexOf(' '))).ToArray();
            // With bolts about 0.264 s apart, the third lands at 0.74 and the sixth at 1.54.
            Assert.Equal(new[] { "t=0.74", "t=1.54" }, bursts);
            Assert.Equal(6, Lines(output, "Enemy1", "inflictor=ArtiRework_FrostBoltProjectile").Length);
            // The body decides the result: a LemurianBody ends frozen with no buffs, while a
            // TitanBody is not frozen and carries an 80% slow instead.
            Assert.Contains(after, EnemyLine(output, "Enemy1"));
        }

        /// <summary>
        /// At 1.2 s all four stacks are held. By 4.6 s the stacks from 0.22 and 0.48 have ended (at
        /// 4.22 and 4.48), leaving two. By 5.5 s the last, from 1.00, ended at 5.00.
        /// </summary>
        [Theory]
        [InlineData(1.2f, @"buffs=\[bdArtiReworkFrostbite x4, .*bdSlow60 x1\]")]
        [InlineData(4.6f, @"buffs=\[bdArtiReworkFrostbite x2, ")]
        [InlineData(5.5f, @"buffs=\[\] frozen=False")]
        public void EachStackExpiresOnItsOwnClockWhenTheHitsStop(float seconds, string buffs)
        {
            // Four bolts land at 0.22, 0.48, 0.74 and 1.00 s; each stack lasts 4 s from its own hit.
            var output = Fire("", 0.8f, seconds, "0,0,15:1000");
            Assert.Equal(4, Lines(output, "Enemy1", "inflictor=ArtiRework_FrostBoltProjectile").Length);
            Assert.Matches(buffs, EnemyLine(output, "Enemy1"));
        }
    }
}
