/*
 * Builds the brew items through Jotunn once vanilla prefabs exist, then keeps their recipes and
 * Fermenter output in step with the config. RegisterAll walks BrewTiers.All in order. For each
 * tier it creates the status effect, a consumable potion cloned from MeadTasty, a cauldron base
 * cloned from MeadBaseTasty, and a Fermenter conversion from base to potion, then renders icons
 * and adds English text. The base items and conversions are kept in two dictionaries keyed by
 * tier. ApplyConfig reads them to rebuild each recipe's requirements, station level and enabled
 * flag, and to rewrite the batch size.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RestedBrews
{
    internal static class BrewRegistrar
    {
        // Vanilla prefabs cloned for the brew base and the potion.
        private const string BaseTemplate = "MeadBaseTasty";
        private const string PotionTemplate = "MeadTasty";
        private const string Cauldron = "piece_cauldron";

        /// <summary>
        /// Filled by Register and read by ApplyConfig and IsRecipeEnabled; a tier that has no entry
        /// here is skipped rather than treated as an error.
        /// </summary>
        private static readonly Dictionary<BrewTier, CustomItem> BaseItems = new Dictionary<BrewTier, CustomItem>();
        private static readonly Dictionary<BrewTier, CustomItemConversion> Conversions = new Dictionary<BrewTier, CustomItemConversion>();

        // Registers every tier once, then unsubscribes so later prefab loads do not register again.
        public static void RegisterAll()
        {
            // The loop index becomes the effect's TierIndex, so a tier's position in BrewTiers.All
            // is how the potion effect finds its tier again later.
            for (int i = 0; i < BrewTiers.All.Count; i++)
            {
                Register(BrewTiers.All[i], i);
            }
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterAll;
        }

        private static void Register(BrewTier tier, int index)
        {
            // Each tier gets its own effect named from its Key, e.g. SE_RestedBrew_forest, and
            // registered before the potion that refers to it.
            SE_RestedBrew effect = ScriptableObject.CreateInstance<SE_RestedBrew>();
            effect.name = tier.EffectName;
            effect.m_name = "$" + tier.Token;
            effect.m_ttl = 1f; // one-shot refresh; the real duration is tracked on the client
            effect.TierIndex = index;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, fixReference: false));

            // A potion that applies the brew effect and disappears.
            CustomItem potion = new CustomItem(tier.PotionPrefab, PotionTemplate, new ItemConfig
            {
                Name = "$" + tier.Token,
                Description = "$" + tier.Token + "_desc",
            });
            // Zeroing the three food values means drinking grants no food; the status effect set
            // below is what consuming the potion applies.
            ItemDrop.ItemData.SharedData data = potion.ItemDrop.m_itemData.m_shared;
            data.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            data.m_food = 0f;
            data.m_foodStamina = 0f;
            data.m_foodEitr = 0f;
            data.m_consumeStatusEffect = effect;
            Tint(potion.ItemPrefab, tier.Tint);
            ItemManager.Instance.AddItem(potion);

            // MinStationLevel and Enabled are taken from config here, but ApplyConfig later
            // rewrites both on the live recipe, together with the ingredients.
            ItemConfig baseConfig = new ItemConfig
            {
                Name = "$" + tier.Token + "_base",
                Description = "$" + tier.Token + "_base_desc",
                CraftingStation = Cauldron,
                MinStationLevel = tier.StationLevel.Value,
                Enabled = tier.Enabled.Value,
            };
            // Entries that ParseIngredients rejects are left out, so an ingredient string with no
            // valid pairs gives a base recipe with no requirements.
            foreach (KeyValuePair<string, int> requirement in tier.ParseIngredients())
            {
                baseConfig.AddRequirement(requirement.Key, requirement.Value);
            }
            CustomItem baseItem = new CustomItem(tier.BasePrefab, BaseTemplate, baseConfig);
            Tint(baseItem.ItemPrefab, tier.Tint);
            ItemManager.Instance.AddItem(baseItem);
            BaseItems[tier] = baseItem;

            // The Fermenter turns one base into PotionsPerBatch potions, 4 by default, e.g.
            // RestedBrew_forest_Base into RestedBrew_forest.
            FermenterConversionConfig conversion = new FermenterConversionConfig
            {
                FromItem = tier.BasePrefab,
                ToItem = tier.PotionPrefab,
                ProducedItems = tier.PotionsPerBatch.Value,
            };
            CustomItemConversion conversionItem = new CustomItemConversion(conversion);
            ItemManager.Instance.AddItemConversion(conversionItem);
            Conversions[tier] = conversionItem;

            RenderIcon(potion, tier);
            RenderIcon(baseItem, tier);
            AddLocalization(tier);
        }

        // Shared renderer materials would tint the vanilla items too, so clone each one.
        private static void Tint(GameObject prefab, Color tint)
        {
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(includeInactive: true))
            {
                renderer.sharedMaterials = renderer.sharedMaterials.Select(material =>
                {
                    if (material == null)
                    {
                        return null;
                    }
                    // Multiplies the copied color by the tint, e.g. white (1,1,1) times the forest
                    // tint gives (0.35,0.75,0.35). Alpha is kept because the tint's alpha is 1.
                    // Materials without _Color are still copied but left untinted.
                    Material clone = new Material(material);
                    if (clone.HasProperty("_Color"))
                    {
                        clone.color = clone.color * tint;
                    }
                    return clone;
                }).ToArray();
            }
        }

        private static void RenderIcon(CustomItem item, BrewTier tier)
        {
            // A thrown error or a null sprite leaves the template's icon in place, and the tier's
            // registration carries on.
            try
            {
                Sprite icon = RenderManager.Instance.Render(item.ItemPrefab, RenderManager.IsometricRotation);
                if (icon != null)
                {
                    item.ItemDrop.m_itemData.m_shared.m_icons = new[] { icon };
                }
            }
            catch (Exception ex)
            {
                RestedBrewsPlugin.Log.LogWarning(tier.DisplayName + ": icon render failed, keeping vanilla icon (" + ex.Message + ")");
            }
        }

        private static void AddLocalization(BrewTier tier)
        {
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();
            // The description follows the config at the time this runs. With Minutes 25 it ends
            // "for 25 minutes."; with Minutes 0 and ComfortLevel 13 it ends "as if you had rested
            // at comfort 13."
            localization.AddTranslation("English", new Dictionary<string, string>
            {
                { tier.Token, tier.DisplayName },
                {
                    tier.Token + "_desc",
                    "A fermented brew from the " + tier.Biomes + ". Drink it to become Rested anywhere" +
                        (tier.Minutes.Value > 0f
                            ? " for " + tier.Minutes.Value.ToString("0.#") + " minutes."
                            : ", as if you had rested at comfort " + tier.MaxComfort.Value + ".")
                },
                { tier.Token + "_base", tier.DisplayName + " base" },
                { tier.Token + "_base_desc", "Ferment this in a Fermenter to make the " + tier.DisplayName + "." },
            });
        }

        // Runs once the items are registered: warn if vanilla Rested is missing and log resolved values.
        public static void ValidateAndLog()
        {
            // Without the live Rested effect, RestedDuration returns 0, so tiers that use a
            // comfort level report 0 minutes.
            SE_Rested rested = ObjectDB.instance?.GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
            if (rested != null)
            {
                RestedBrewsPlugin.Log.LogInfo("Live Rested: base " + rested.m_baseTTL + "s, +" + rested.m_TTLPerComfortLevel + "s per comfort level.");
            }
            else
            {
                RestedBrewsPlugin.Log.LogWarning("Could not find the vanilla Rested effect; brews will do nothing.");
            }

            ApplyConfig();
            foreach (BrewTier tier in BrewTiers.All)
            {
                string source = tier.Minutes.Value > 0f ? "fixed" : "comfort " + tier.MaxComfort.Value;
                // Example line: "Forest Draught: 20 min (comfort 13), cauldron level 1,
                // ingredients BoneFragments:5,Thistle:3, enabled True" when comfort 13 resolves to
                // 1200 seconds. The enabled value is read after ApplyConfig has checked the
                // ingredients.
                RestedBrewsPlugin.Log.LogInfo(tier.DisplayName + ": " + (tier.DurationSeconds() / 60f).ToString("0.#") + " min (" + source + "), " +
                    "cauldron level " + tier.StationLevel.Value + ", ingredients " + tier.Ingredients.Value +
                    ", enabled " + IsRecipeEnabled(tier));
            }
        }

        // Apply config at registration time and on synchronized config changes.
        public static void ApplyConfig()
        {
            // Without ObjectDB no ingredient name can be resolved, so nothing changes;
            // ValidateAndLog calls this again once items are registered.
            if (ObjectDB.instance == null)
            {
                return;
            }
            foreach (BrewTier tier in BrewTiers.All)
            {
                if (!BaseItems.TryGetValue(tier, out CustomItem item) || item.Recipe?.Recipe == null)
                {
                    continue;
                }
                Recipe recipe = item.Recipe.Recipe;

                List<Piece.Requirement> requirements = new List<Piece.Requirement>();
                List<string> unknown = new List<string>();
                // Each name must resolve to an ObjectDB prefab that has an ItemDrop. "Thistle:3"
                // becomes a recoverable requirement of 3 Thistle, while a misspelt name goes into
                // unknown.
                foreach (KeyValuePair<string, int> requirement in tier.ParseIngredients())
                {
                    GameObject prefab = ObjectDB.instance.GetItemPrefab(requirement.Key);
                    ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                    if (drop == null)
                    {
                        unknown.Add(requirement.Key);
                        continue;
                    }
                    requirements.Add(new Piece.Requirement { m_resItem = drop, m_amount = requirement.Value, m_recover = true });
                }
                if (unknown.Count > 0)
                {
                    RestedBrewsPlugin.Log.LogWarning(tier.DisplayName + ": unknown ingredient(s) " + string.Join(", ", unknown) + "; recipe disabled.");
                }
                recipe.m_resources = requirements.ToArray();
                recipe.m_minStationLevel = tier.StationLevel.Value;
                // The recipe is offered only when config enables it, every name resolved and at
                // least one requirement is left; an empty or fully invalid ingredient string
                // disables it even with Enabled true.
                recipe.m_enabled = tier.Enabled.Value && unknown.Count == 0 && requirements.Count > 0;

                // Writes the batch size to the stored conversion config and, through
                // SetProducedItems, to the Fermenter prefab's own conversion entries.
                if (Conversions.TryGetValue(tier, out CustomItemConversion conversionItem) &&
                    conversionItem.Config is FermenterConversionConfig conversion)
                {
                    conversion.ProducedItems = tier.PotionsPerBatch.Value;
                    SetProducedItems(tier, tier.PotionsPerBatch.Value);
                }
            }
        }

        private static bool IsRecipeEnabled(BrewTier tier)
        {
            return BaseItems.TryGetValue(tier, out CustomItem item) &&
                item.Recipe?.Recipe != null &&
                item.Recipe.Recipe.m_enabled;
        }

        // Writes a changed batch count onto the live Fermenter entry for this tier's base.
        private static void SetProducedItems(BrewTier tier, int amount)
        {
            Fermenter fermenter = PrefabManager.Instance.GetPrefab("fermenter")?.GetComponent<Fermenter>();
            if (fermenter == null)
            {
                return;
            }
            foreach (Fermenter.ItemConversion conversion in fermenter.m_conversion)
            {
                // Entries are matched by the name of the base prefab, so every Fermenter entry
                // whose input is this tier's base gets the new amount. A missing fermenter prefab
                // leaves everything unchanged.
                if (conversion.m_from != null && conversion.m_from.name == tier.BasePrefab)
                {
                    conversion.m_producedItems = amount;
                }
            }
        }
    }
}
