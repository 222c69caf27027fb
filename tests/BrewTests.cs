using RestedBrews.Example;
using System.Linq;
using Xunit;

namespace RestedBrews.Tests
{
    public class BrewTests
    {
        public BrewTests()
        {
            Assert.Contains("Rested Brews v1.0.0 loaded.", World.StartLog);
        }

        [Fact]
        public void Register_puts_four_brews_with_cauldron_recipes_and_fermenter_conversions_into_ObjectDB()
        {
            foreach (BrewTier tier in BrewTiers.All)
            {
                Assert.NotNull(ObjectDB.instance.GetItemPrefab(tier.PotionPrefab));
                Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == tier.BasePrefab);
                Assert.Equal("piece_cauldron", recipe.m_craftingStation.name);
                Assert.Equal(tier.StationLevel.Value, recipe.m_minStationLevel);
                Fermenter.ItemConversion conversion = Host.Fermenter.m_conversion.Single(c => c.m_from.name == tier.BasePrefab);
                Assert.Equal(tier.PotionPrefab, conversion.m_to.name);
                Assert.Equal(tier.PotionsPerBatch.Value, conversion.m_producedItems);
            }
        }
    }
}
