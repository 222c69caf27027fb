/*
 * Checks the plug-in's main jobs end to end in the shared test world. It covers loading and
 * clamping the cfg file, the Harmony patches, and potions, recipes and fermenter conversions made
 * once. It also covers the start-up validation log, server sync, and how drinking a brew sets
 * Rested and runs it down. Each test starts from the state World.Restore leaves, so a test may
 * change config values, comfort or effects freely.
 */
using HarmonyLib;
using Jotunn.Managers;
using RestedBrews.Example;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace RestedBrews.Tests
{
    // One test a job.
    public class BrewTests : WorldTest
    {
        [Fact]
        public void Load_binds_the_cfg_file_clamped_and_patches_both_methods()
        {
            // Tier 1's Minutes comes from the test cfg. Tier 4's PotionsPerBatch was written there
            // as 50, so reading 20 shows the loaded value was clamped to its range.
            Assert.Equal(20f, BrewTiers.All[0].Minutes.Value);
            Assert.Equal(20, BrewTiers.All[3].PotionsPerBatch.Value);
            foreach (MethodBase method in new[] { AccessTools.Method(typeof(Player), nameof(Player.CanConsumeItem)), AccessTools.Method(typeof(SE_Rested), nameof(SE_Rested.UpdateStatusEffect)) })
            {
                // Both game methods must carry a postfix whose owner is the plug-in's GUID.
                Assert.Contains(Harmony.GetPatchInfo(method).Postfixes, patch => patch.owner == RestedBrewsPlugin.PluginGuid);
            }
        }

        [Fact]
        public void Register_adds_tinted_potions_bases_cauldron_recipes_and_fermenter_conversions_once()
        {
            GameObject mead = ObjectDB.instance.GetItemPrefab("MeadTasty");
            Color meadColor = mead.GetComponent<Renderer>().sharedMaterials[0].color;
            foreach (BrewTier tier in BrewTiers.All)
            {
                ItemDrop.ItemData.SharedData potion = World.Potion(tier);
                Assert.Equal(ItemDrop.ItemData.ItemType.Consumable, potion.m_itemType);
                Assert.Equal(0f, potion.m_food + potion.m_foodStamina + potion.m_foodEitr);
                // Each potion's first material color must equal the mead color times the tier's
                // tint, so every tier gets its own shade of the same base color.
                Assert.Equal(meadColor * tier.Tint, ObjectDB.instance.GetItemPrefab(tier.PotionPrefab).GetComponent<Renderer>().sharedMaterials[0].color);
                Assert.Equal(tier.DisplayName, LocalizationManager.Instance.GetLocalization().TryTranslate("English", potion.m_name));
                Recipe recipe = World.RecipeOf(tier);
                Assert.Equal("piece_cauldron", recipe.m_craftingStation.name);
                Assert.Equal(tier.DefaultStationLevel, recipe.m_minStationLevel);
                // Single fails both when a tier's conversion is missing and when it was added to
                // the fermenter twice.
                Fermenter.ItemConversion conversion = Host.Fermenter.m_conversion.Single(c => c.m_from.name == tier.BasePrefab);
                Assert.Equal(tier.PotionPrefab, conversion.m_to.name);
                Assert.Equal(tier.PotionsPerBatch.Value, conversion.m_producedItems);
            }
            // The vanilla mead keeps its food value, and both vanilla colors stay unchanged, so
            // the potions were made without editing the vanilla prefabs.
            Assert.Equal(10f, mead.GetComponent<ItemDrop>().m_itemData.m_shared.m_food);
            Assert.Equal(new Color(0.9f, 0.7f, 0.2f), meadColor);
            Assert.Equal(new Color(0.8f, 0.6f, 0.3f), ObjectDB.instance.GetItemPrefab("MeadBaseTasty").GetComponent<Renderer>().sharedMaterials[0].color);

            int items = ObjectDB.instance.m_items.Count;
            // Raising Jotunn's ready events a second time must add no items and leave four
            // recipes, so registration happens only once.
            World.Capture(() =>
            {
                PrefabManager.Instance.VanillaPrefabsAvailable();
                ItemManager.Instance.ObjectDBReady();
            });
            Assert.Equal(items, ObjectDB.instance.m_items.Count);
            Assert.Equal(4, ObjectDB.instance.m_recipes.Count);
        }

        [Fact]
        public void Validate_logs_live_Rested_and_each_tiers_duration_source_and_state()
        {
            Assert.Contains("Live Rested: base 300s, +60s per comfort level.", World.StartLog);
            Assert.Contains("Forest Draught: 20 min (fixed), cauldron level 1, ingredients BoneFragments:5,Thistle:3, enabled True", World.StartLog);
            BrewTiers.All[0].Minutes.Value = 0f;
            BrewTiers.All[0].Enabled.Value = false;
            string output = World.Capture(() => ItemManager.Instance.ObjectDBReady());
            // With Minutes at 0 the duration follows live Rested at the tier's comfort level: 300
            // + (13 − 1) × 60 = 1020 s, which is 17 min.
            Assert.Contains("Forest Draught: 17 min (comfort 13), cauldron level 1, ingredients BoneFragments:5,Thistle:3, enabled False", output);
        }

        [Fact]
        public void Server_sync_applies_admin_values_to_the_recipe_and_live_fermenter()
        {
            BrewTier tier = BrewTiers.All[2];
            World.Sync("[3 - Mistfield Draught]\nIngredients = Barley:4\nCauldronLevel = 6\nEnabled = false\nPotionsPerBatch = 9");
            Piece.Requirement requirement = World.RecipeOf(tier).m_resources.Single();
            Assert.Equal(("Barley", 4), (requirement.m_resItem.name, requirement.m_amount));
            Assert.Equal(6, World.RecipeOf(tier).m_minStationLevel);
            Assert.False(World.RecipeOf(tier).m_enabled);
            Assert.Equal(9, Host.Fermenter.m_conversion.Single(c => c.m_from.name == tier.BasePrefab).m_producedItems);
        }

        [Fact]
        public void Drink_lengthens_Rested_to_the_brew_duration()
        {
            // Drink returns true when the brew was taken; its HUD text reaches the console, so
            // Capture can read it.
            string output = World.Capture(() => Assert.True(Host.Drink(BrewTiers.All[0])));
            Assert.Contains("[HUD Center] Rested for 20 min", output);
            Assert.Equal(20f, Host.RestedMinutesLeft(), 3);
        }

        [Fact]
        public void Drink_is_refused_only_while_the_Rested_left_covers_it()
        {
            Host.Drink(BrewTiers.All[0]);
            string output = World.Capture(() => Assert.False(Host.Drink(BrewTiers.All[0])));
            Assert.Contains("[HUD Center] You are already well rested", output);
            // After 19 of the 20 minutes only 1 is left, which no longer covers the brew, so the
            // next drink is accepted and resets Rested to 20.
            Host.Pass(19 * 60);
            Assert.True(Host.Drink(BrewTiers.All[0]));
            Assert.Equal(20f, Host.RestedMinutesLeft(), 3);
            World.Restore();

            // At comfort 40 vanilla Rested lasts 300 + 39 × 60 = 2640 s, or 44 min, longer than
            // the second tier's 25 min, so that drink is refused and the 44 min stay.
            Host.Player.m_comfortLevel = 40;
            Host.Player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectRested);
            Assert.False(Host.Drink(BrewTiers.All[1]));
            Assert.Equal(44f, Host.RestedMinutesLeft(), 3);
        }

        [Fact]
        public void Brew_Rested_pauses_at_a_fire_and_runs_down_away_from_it()
        {
            Host.Drink(BrewTiers.All[1]);
            Host.Player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectCampFire);
            // Near the fire a minute passes without Rested falling from the second tier's 25 min;
            // away from it, the same minute takes it to 24.
            Host.Pass(60);
            Assert.Equal(25f, Host.RestedMinutesLeft(), 3);
            Host.Player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectCampFire);
            Host.Pass(60);
            Assert.Equal(24f, Host.RestedMinutesLeft(), 3);
        }
    }
}
