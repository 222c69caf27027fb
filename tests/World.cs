/*
 * Builds one game world for every test by starting the example host against a fresh cfg file. It
 * gives tests helpers to capture console output, apply a server config, look up a tier's recipe or
 * potion data, and reset state. WorldTest ties them together: its constructor forces the start,
 * and its Dispose calls Restore after each test.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using RestedBrews.Example;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The plug-in's state is static and shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RestedBrews.Tests
{
    // One world for all tests, started through the example's host with a cfg file of its own.
    internal static class World
    {
        /// <summary>
        /// Static initializers run in textual order, so StartValues takes its snapshot only after
        /// Start has loaded and clamped the cfg.
        /// </summary>
        public static readonly string StartLog = Start();
        /// <summary>
        /// Collects every ConfigEntryBase field of every tier, plus PauseNearFire, together with
        /// its current Value. The Value is read through reflection because the entries have
        /// different generic types.
        /// </summary>
        private static readonly List<KeyValuePair<object, object>> StartValues = BrewTiers.All
            .SelectMany(tier => typeof(BrewTier).GetFields().Select(field => field.GetValue(tier)).OfType<ConfigEntryBase>())
            .Append(BrewTiers.PauseNearFire)
            .Select(entry => new KeyValuePair<object, object>(entry, entry.GetType().GetProperty("Value").GetValue(entry)))
            .ToList();

        private static string Start()
        {
            // A new directory per run keeps cfg files from earlier runs from being loaded.
            string dir = Path.Combine(Path.GetTempPath(), "restedbrews-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, RestedBrewsPlugin.PluginGuid + ".cfg"),
                "[1 - Forest Draught]\nMinutes = 20\n[4 - Emberfrost Draught]\nPotionsPerBatch = 50 # above the range\n");
            return Capture(() => Host.Start(dir));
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

        public static string Sync(string serverCfg)
        {
            // The lines reach Jotunn as if the server had sent them for the plug-in's config.
            return Capture(() => SynchronizationManager.Instance.ReceiveServerConfig(Host.Plugin.Config, serverCfg.Split('\n')));
        }

        public static Recipe RecipeOf(BrewTier tier)
        {
            // A recipe is matched by the base item it makes, not by the potion. Single throws if
            // none match or several do.
            return ObjectDB.instance.m_recipes.Single(recipe => recipe.m_item.name == tier.BasePrefab);
        }

        public static ItemDrop.ItemData.SharedData Potion(BrewTier tier)
        {
            return ObjectDB.instance.GetItemPrefab(tier.PotionPrefab).GetComponent<ItemDrop>().m_itemData.m_shared;
        }

        // Puts back the player's effects and comfort, and the config values the world started with.
        public static void Restore()
        {
            Host.Pass(2);
            Host.Player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectRested);
            Host.Player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectCampFire);
            Host.Player.m_comfortLevel = 1;
            foreach (KeyValuePair<object, object> start in StartValues)
            {
                // Value is set through reflection for the same reason it was read that way, the
                // entries' differing generic types.
                start.Key.GetType().GetProperty("Value").SetValue(start.Key, start.Value);
            }
            Sync("");
        }
    }

    public abstract class WorldTest : IDisposable
    {
        protected WorldTest()
        {
            // Touching World here forces its one-time start before the first test body runs.
            Assert.Contains("Rested Brews v1.0.0 loaded.", World.StartLog);
        }

        public void Dispose()
        {
            World.Restore();
        }
    }
}
