using RestedBrews.Example;
using System;
using System.IO;
using Xunit;

// The plug-in's state is static and shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RestedBrews.Tests
{
    // One world for all tests, started through the example's host with a cfg file of its own.
    internal static class World
    {
        public static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "restedbrews-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string StartLog = Start();

        private static string Start()
        {
            Directory.CreateDirectory(ConfigDir);
            File.WriteAllText(Path.Combine(ConfigDir, RestedBrewsPlugin.PluginGuid + ".cfg"),
                "[1 - Forest Draught]\nMinutes = 20\n[4 - Emberfrost Draught]\nPotionsPerBatch = 50 # above the range\n");
            return Capture(() => Host.Start(ConfigDir));
        }

        // Runs the action and returns what it printed: log lines and HUD messages.
        public static string Capture(Action action)
        {
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }
    }
}
