/*
 * Pins down the smaller rules the brew jobs rest on. These are how ingredient strings are parsed,
 * when a recipe is forced off, where a zero Minutes value takes its duration, and how Rested is
 * kept, extended or left running at a fire. Tests with two setups call World.Restore between them,
 * so the second half starts from the world's starting values.
 */
using Jotunn.Managers;
using RestedBrews.Example;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RestedBrews.Tests
{
    // The rules and branches the jobs rest on.
    public class RuleTests : WorldTest
    {
        [Fact]
        public void ParseIngredients_skips_bad_entries_with_a_warning_and_blank_ones_silently()
        {
            BrewTier tier = BrewTiers.All[0];
            // Entries are trimmed and duplicates are kept. Barley has no amount, Resin's amount is
            // zero and Wood's is not a number, so only the two Thistle entries survive.
            tier.Ingredients.Value = "Thistle:2, Barley ,Resin:0,Wood:lots,Thistle:1,";
            List<KeyValuePair<string, int>> parsed = null;
            string output = World.Capture(() => parsed = tier.ParseIngredients());
            Assert.Equal(new[] { new KeyValuePair<string, int>("Thistle", 2), new KeyValuePair<string, int>("Thistle", 1) }, parsed);
            Assert.Contains("[Warning:Rested Brews] Forest Draught: ignoring bad ingredient entry 'Barley'", output);
            Assert.Contains("'Resin:0'", output);
            Assert.Contains("'Wood:lots'", output);
            // Exactly three warnings appear, because the empty entry after the trailing comma is
            // dropped without one.
            Assert.Equal(3, Regex.Matches(output, "ignoring").Count);
        }

        [Fact]
        public void Unknown_ingredient_or_empty_list_disables_the_recipe_whatever_Enabled_says()
        {
            BrewTier tier = BrewTiers.All[0];
            // Enabled = true is overridden, but the known ingredient is still set on the recipe.
            string output = World.Sync("[1 - Forest Draught]\nEnabled = true\nIngredients = BoneFragments:5,Unobtainium:1");
            Assert.Contains("[Warning:Rested Brews] Forest Draught: unknown ingredient(s) Unobtainium; recipe disabled.", output);
            Assert.False(World.RecipeOf(tier).m_enabled);
            Assert.Equal("BoneFragments", World.RecipeOf(tier).m_resources.Single().m_resItem.name);

            // An empty ingredient list leaves no requirements and disables the recipe as well.
            World.Sync("[1 - Forest Draught]\nIngredients =");
            Assert.False(World.RecipeOf(tier).m_enabled);
            Assert.Empty(World.RecipeOf(tier).m_resources);
        }

        [Fact]
        public void Minutes_0_takes_live_Rested_at_ComfortLevel_and_without_Rested_a_drink_does_nothing()
        {
            BrewTier tier = BrewTiers.All[0];
            tier.Minutes.Value = 0f;
            // 17 min is 300 + (13 − 1) × 60 s, which is Rested at the tier's comfort level.
            Assert.Contains("Rested for 17 min", World.Capture(() => Host.Drink(tier)));
            World.Restore();

            tier.Minutes.Value = 0f;
            StatusEffect rested = ObjectDB.instance.GetStatusEffect(SEMan.s_statusEffectRested);
            // Taking the vanilla Rested effect out and re-running ObjectDBReady makes the plug-in
            // look it up again and find nothing.
            ObjectDB.instance.m_StatusEffects.Remove(rested);
            try
            {
                string output = World.Capture(() =>
                {
                    ItemManager.Instance.ObjectDBReady();
                    Host.Drink(tier);
                });
                Assert.Equal(0f, tier.DurationSeconds());
                Assert.Contains("[Warning:Rested Brews] Could not find the vanilla Rested effect; brews will do nothing.", output);
                Assert.DoesNotContain("[HUD", output);
                Assert.False(Host.Player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectRested));
            }
            finally
            {
                // The effect goes back even if an assertion fails, because every later test shares
                // this ObjectDB.
                ObjectDB.instance.m_StatusEffects.Add(rested);
            }
        }

        [Fact]
        public void Rested_is_never_shortened_and_a_weaker_brew_keeps_the_stronger_duration()
        {
            Host.Player.m_comfortLevel = 40;
            Host.Player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectRested);
            // After 34 of 44 minutes only 10 are left, under the second tier's 25, so the drink is
            // accepted. Yet the time returns to 44 rather than dropping to 25.
            Host.Pass(34 * 60);
            Assert.True(Host.Drink(BrewTiers.All[1]));
            Assert.Equal(44f, Host.RestedMinutesLeft(), 3);

            StatusEffect rested = Host.Player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);
            // Applying the first tier's weaker 20 min effect directly leaves the recorded brew
            // duration at the stronger 25 min.
            World.Capture(() => Host.Player.GetSEMan().AddStatusEffect(World.Potion(BrewTiers.All[0]).m_consumeStatusEffect));
            Assert.Equal(25f * 60f, SE_RestedBrew.ActiveBrewDuration(rested));
        }

        [Fact]
        public void Rested_runs_down_at_a_fire_when_PauseNearFire_is_off_or_no_brew_granted_it()
        {
            BrewTiers.PauseNearFire.Value = false;
            Host.Drink(BrewTiers.All[1]);
            Host.Player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectCampFire);
            Host.Pass(60);
            Assert.Equal(24f, Host.RestedMinutesLeft(), 3);
            World.Restore();

            // Vanilla Rested at comfort 1 lasts 300 s. With no brew behind it, the fire does not
            // pause it, so a minute leaves 4 min.
            Host.Player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectRested);
            Host.Player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectCampFire);
            Host.Pass(60);
            Assert.Equal(4f, Host.RestedMinutesLeft(), 3);
        }
    }
}
