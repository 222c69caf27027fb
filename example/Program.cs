/*
 * Runs the example end to end: starts the host with an optional config folder, lists each brew
 * tier's potion, recipe and fermenter conversion, then drinks and lets time pass while printing
 * the Rested minutes left. When a second argument names a cfg file, its lines are applied as the
 * server's config and the brews are listed again.
 */
using Jotunn.Managers;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace RestedBrews.Example
{
    // dotnet run --project example -- [config dir] [server cfg file]
    public static class Program
    {
        public static void Main(string[] args)
        {
            Host.Start(args.Length > 0 ? args[0] : null);
            PrintBrews();

            Drink(BrewTiers.All[0]);
            // If the first drink's effect is still running, SEMan only resets its time instead of
            // adding a copy.
            Drink(BrewTiers.All[0]);
            Drink(BrewTiers.All[1]);
            // CampFire has no TTL, so it stays on through the next Pass until it is removed.
            Host.Player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectCampFire);
            Host.Pass(60);
            // "0.#" prints at most one decimal, e.g. 3.75 as 3.8 and 4 as 4.
            Console.WriteLine("After 60 s at a fire: Rested left " + Host.RestedMinutesLeft().ToString("0.#") + " min");
            Host.Player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectCampFire);
            Host.Pass(60);
            Console.WriteLine("After 60 s away from the fire: Rested left " + Host.RestedMinutesLeft().ToString("0.#") + " min");

            if (args.Length > 1)
            {
                Console.WriteLine("Server config synchronized from " + args[1]);
                // Only entries tagged IsAdminOnly take values from the file.
                SynchronizationManager.Instance.ReceiveServerConfig(Host.Plugin.Config, File.ReadAllLines(args[1]));
                PrintBrews();
            }
        }

        private static void Drink(BrewTier tier)
        {
            Console.WriteLine("Drinking the " + tier.DisplayName + "...");
            bool drunk = Host.Drink(tier);
            Console.WriteLine((drunk ? "  drunk" : "  refused") + "; Rested left " + Host.RestedMinutesLeft().ToString("0.#") + " min");
        }

        private static void PrintBrews()
        {
            foreach (BrewTier tier in BrewTiers.All)
            {
                ItemDrop potion = ObjectDB.instance.GetItemPrefab(tier.PotionPrefab).GetComponent<ItemDrop>();
                // First throws when nothing matches; for example, a tier whose item config names
                // no crafting station gets no recipe.
                Recipe recipe = ObjectDB.instance.m_recipes.First(r => r.m_item.name == tier.BasePrefab);
                Fermenter.ItemConversion conversion = Host.Fermenter.m_conversion.First(c => c.m_from.name == tier.BasePrefab);
                Console.WriteLine(LocalizationManager.Instance.GetLocalization().TryTranslate("English", potion.m_itemData.m_shared.m_name) +
                    " (" + potion.m_itemData.m_shared.m_itemType + ", food " + potion.m_itemData.m_shared.m_food + ", tint " + potion.gameObject.GetComponent<Renderer>().sharedMaterials[0].color + ")");
                Console.WriteLine("  recipe: " + recipe.m_item.name + " at " + recipe.m_craftingStation.name + " level " + recipe.m_minStationLevel +
                    " from " + string.Join(", ", recipe.m_resources.Select(r => r.m_amount + " " + r.m_resItem.name)) + "; enabled " + recipe.m_enabled);
                Console.WriteLine("  fermenter: " + conversion.m_from.name + " -> " + conversion.m_producedItems + " x " + conversion.m_to.name);
            }
        }
    }
}
