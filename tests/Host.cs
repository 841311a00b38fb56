using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArtificerRework.Tests
{
    /// <summary>
    /// Runs the example host (the loader's and the game's part) on the plug-in in a fresh load
    /// context, so each run starts from a new game, a new plug-in and new static state; returns
    /// what it printed.
    /// </summary>
    internal static class Host
    {
        private sealed class Fresh : AssemblyLoadContext
        {
            public Fresh() : base(isCollectible: true) { }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return name.Name is "Example" or "Stubs" or "ArtificerRework" && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        /// <summary>A new config folder for one test.</summary>
        public static string NewConfigDir() => Directory.CreateTempSubdirectory("artirework").FullName;

        public static string CfgPath(string dir) => Path.Combine(dir, "com.ror2.artificer.rework.cfg");

        /// <summary>Runs the example with these arguments; before, when given, is the test's own call into the fresh game.</summary>
        public static string Run(string[] args, Action<Assembly> before = null)
        {
            var alc = new Fresh();
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                var example = alc.LoadFromAssemblyName(new AssemblyName("Example"));
                before?.Invoke(alc.LoadFromAssemblyName(new AssemblyName("Stubs")));
                var code = example.EntryPoint.Invoke(null, new object[] { args });
                Assert.Equal(0, code);
            }
            finally
            {
                Console.SetOut(console);
                alc.Unload();
            }
            return output.ToString();
        }

        public static string Run(params string[] args) => Run(args, null);
    }
}
