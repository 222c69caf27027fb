/*
 * Defines the brew tiers and binds their settings. Each BrewTier holds fixed defaults plus
 * ConfigEntry fields that BindConfig fills, and builds its prefab, effect and localization names
 * from Key. DurationSeconds and ParseIngredients read the current config values, so they only work
 * after BindConfig has bound the entries. Other code refers to a tier by its index in
 * BrewTiers.All.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RestedBrews
{
    // One brewable rested drink: cauldron -> brew base, Fermenter -> the potion.
    public class BrewTier
    {
        /// <summary>
        /// Two tiers with the same Key would produce the same prefab, effect and token names.
        /// </summary>
        public string Key;
        public string DisplayName;
        public string Biomes;
        public Color Tint;
        /// <summary>
        /// The Default fields only supply the default values passed to config.Bind; after binding,
        /// code reads the ConfigEntry values.
        /// </summary>
        public string DefaultIngredients;
        public int DefaultStationLevel;
        public int DefaultMaxComfort;
        /// <summary>
        /// Left at 0 for the forest tier, which makes that tier use its comfort level.
        /// </summary>
        public float DefaultMinutes;

        // Bound in BrewTiers.BindConfig.
        public ConfigEntry<bool> Enabled;
        public ConfigEntry<string> Ingredients;
        public ConfigEntry<int> StationLevel;
        public ConfigEntry<int> MaxComfort;   // pure Rested duration by comfort level
        public ConfigEntry<float> Minutes;    // > 0 overrides MaxComfort with a fixed duration
        public ConfigEntry<int> PotionsPerBatch;

        /// <summary>
        /// Key "forest" gives RestedBrew_forest_Base, RestedBrew_forest, SE_RestedBrew_forest and
        /// restedbrew_forest.
        /// </summary>
        public string BasePrefab { get { return "RestedBrew_" + Key + "_Base"; } }
        public string PotionPrefab { get { return "RestedBrew_" + Key; } }
        public string EffectName { get { return "SE_RestedBrew_" + Key; } }
        public string Token { get { return "restedbrew_" + Key; } }

        /// <summary>
        /// Minutes 25 gives 1500 seconds. With Minutes 0 the time comes from the live Rested effect
        /// at MaxComfort, and it is 0 when that effect cannot be found.
        /// </summary>
        public float DurationSeconds()
        {
            return Minutes.Value > 0f
                ? Minutes.Value * 60f
                : SE_RestedBrew.RestedDuration(MaxComfort.Value);
        }

        public List<KeyValuePair<string, int>> ParseIngredients()
        {
            List<KeyValuePair<string, int>> result = new List<KeyValuePair<string, int>>();
            // "BoneFragments:5,Thistle:3" gives (BoneFragments,5),(Thistle,3). "Thistle",
            // "Thistle:x" and "Thistle:0" are skipped with a warning. Blank entries, from an empty
            // string or a trailing comma, are skipped silently, so the result can be empty.
            // Duplicate names stay as separate pairs.
            foreach (string pair in Ingredients.Value.Split(','))
            {
                string[] parts = pair.Split(':');
                int amount;
                if (parts.Length != 2 || !int.TryParse(parts[1].Trim(), out amount) || amount < 1)
                {
                    if (pair.Trim().Length > 0)
                    {
                        RestedBrewsPlugin.Log.LogWarning(DisplayName + ": ignoring bad ingredient entry '" + pair.Trim() + "'");
                    }
                    continue;
                }
                // Names are trimmed but not checked here; ApplyConfig resolves them against
                // ObjectDB.
                result.Add(new KeyValuePair<string, int>(parts[0].Trim(), amount));
            }
            return result;
        }
    }

    // The four rested brews, earliest first.
    public static class BrewTiers
    {
        /// <summary>
        /// Order matters: each tier's index is stored in its status effect, and its config section
        /// number is that index plus 1.
        /// </summary>
        public static readonly List<BrewTier> All = new List<BrewTier>
        {
            new BrewTier
            {
                Key = "forest",
                DisplayName = "Forest Draught",
                Biomes = "Black Forest",
                Tint = new Color(0.35f, 0.75f, 0.35f),
                DefaultIngredients = "BoneFragments:5,Thistle:3",
                DefaultStationLevel = 1,
                DefaultMaxComfort = 13,
            },
            new BrewTier
            {
                Key = "frostmarsh",
                DisplayName = "Frostmarsh Draught",
                Biomes = "Swamp + Mountains",
                Tint = new Color(0.45f, 0.85f, 0.95f),
                DefaultIngredients = "Bloodbag:2,Turnip:3,Onion:3,FreezeGland:1",
                DefaultStationLevel = 3,
                DefaultMaxComfort = 17,
                DefaultMinutes = 25f,
            },
            new BrewTier
            {
                Key = "mistfield",
                DisplayName = "Mistfield Draught",
                Biomes = "Plains + Mistlands",
                Tint = new Color(0.75f, 0.5f, 0.95f),
                DefaultIngredients = "Cloudberry:5,Barley:3,RoyalJelly:2,MushroomJotunPuffs:2",
                DefaultStationLevel = 5,
                DefaultMaxComfort = 20,
                DefaultMinutes = 30f,
            },
            new BrewTier
            {
                Key = "emberfrost",
                DisplayName = "Emberfrost Draught",
                Biomes = "Ashlands + Deep North",
                Tint = new Color(1f, 0.45f, 0.2f),
                DefaultIngredients = "Vineberry:3,Fiddleheadfern:2,MushroomSmokePuff:2,Lingonberry:5",
                DefaultStationLevel = 7,
                DefaultMaxComfort = 22,
                DefaultMinutes = 35f,
            },
        };

        /// <summary>
        /// A global switch, read by the Rested update patch on each update.
        /// </summary>
        public static ConfigEntry<bool> PauseNearFire;

        public static void BindConfig(ConfigFile config)
        {
            PauseNearFire = config.Bind("0 - General", "PauseNearFire", true,
                new ConfigDescription("Pause a brew's Rested timer while you are within a fire's warmth.",
                    null, new ConfigurationManagerAttributes { IsAdminOnly = true }));

            for (int i = 0; i < All.Count; i++)
            {
                BrewTier tier = All[i];
                // Sections are numbered from 1 in list order, e.g. "1 - Forest Draught", so
                // reordering All changes which section a tier reads.
                string section = (i + 1) + " - " + tier.DisplayName;
                ConfigurationManagerAttributes admin = new ConfigurationManagerAttributes { IsAdminOnly = true };

                tier.Enabled = config.Bind(section, "Enabled", true,
                    new ConfigDescription("Allow brewing the " + tier.DisplayName + " (" + tier.Biomes + ").", null, admin));
                tier.Ingredients = config.Bind(section, "Ingredients", tier.DefaultIngredients,
                    new ConfigDescription("Cauldron ingredients for the brew base, as Prefab:amount pairs separated by commas.", null, admin));
                // Values outside the range are held to its bounds, here cauldron level 1 to 10.
                tier.StationLevel = config.Bind(section, "CauldronLevel", tier.DefaultStationLevel,
                    new ConfigDescription("Cauldron level needed (1 + number of attached Cauldron upgrades).", new AcceptableValueRange<int>(1, 10), admin));
                tier.MaxComfort = config.Bind(section, "ComfortLevel", tier.DefaultMaxComfort,
                    new ConfigDescription("If Minutes is 0, the potion grants Rested as if you rested at this comfort level (default: the best comfort buildable in this tier).", new AcceptableValueRange<int>(1, 40), admin));
                tier.Minutes = config.Bind(section, "Minutes", tier.DefaultMinutes,
                    new ConfigDescription("Fixed Rested duration in minutes. 0 = use ComfortLevel instead.", new AcceptableValueRange<float>(0f, 180f), admin));
                tier.PotionsPerBatch = config.Bind(section, "PotionsPerBatch", 4,
                    new ConfigDescription("Potions produced by one fermented brew base.", new AcceptableValueRange<int>(1, 20), admin));
            }
        }
    }
}
