/*
 * Runs the plug-in with Fireball as secondary, holds then releases it, and checks the log has no
 * errors, the config file exists and only the aimed-at enemy took fireball damage.
 */
using System.IO;
using Xunit;

namespace ArtificerRework.Tests
{
    public class PluginTests
    {
        [Fact]
        public void LoadsWithoutErrorsAndFireballHitsOnlyTheEnemyInRange()
        {
            var dir = Host.NewConfigDir();
            // Enemy1 sits 25 along the aim axis 0,0,1; Enemy2 sits 30 off to the side.
            var output = Host.Run("--config", dir, "--skill", "secondary=ArtiRework_Fireball", "--press", "secondary", "--hold", "2",
                "--enemy", "0,0,25", "--enemy", "30,0,0", "--aim", "0,0,1", "--seconds", "4");
            Assert.DoesNotContain("[Error", output);
            Assert.True(File.Exists(Host.CfgPath(dir)));
            Assert.Matches(@"damage victim=Enemy1 amount=\d+.* inflictor=ArtiRework_FireballProjectile", output);
            Assert.DoesNotContain("damage victim=Enemy2", output);
        }
    }
}
