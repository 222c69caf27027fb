/*
 * Builds a small game world and drives the plug-in through it. Start fills ObjectDB with
 * vanilla-style items and the Rested and CampFire effects, makes the cauldron and fermenter
 * pieces, creates the plug-in, then announces the prefabs and a ready ObjectDB before creating the
 * local player. Drink, Pass and RestedMinutesLeft all act on that player's status effects, so
 * Start must run first.
 */
using BepInEx;
using Jotunn.Managers;
using System.Linq;
using UnityEngine;

namespace RestedBrews.Example
{
    // Plays the host's part: builds the vanilla world, loads the plug-in and raises the game's moments.
    public static class Host
    {
        public static RestedBrewsPlugin Plugin;
        public static Player Player;
        public static Fermenter Fermenter;

        public static void Start(string configDir)
        {
            if (configDir != null)
            {
                // Set before the plug-in exists, because BaseUnityPlugin's constructor opens
                // GUID.cfg under this path; null keeps the default.
                Paths.ConfigPath = configDir;
            }
            // Its Awake sets ObjectDB.instance, which all later lookups use.
            ObjectDB db = new GameObject("_GameMain").AddComponent<ObjectDB>();
            db.m_items.Add(Item("MeadBaseTasty", ItemDrop.ItemData.ItemType.Material, new Color(0.8f, 0.6f, 0.3f)));
            GameObject mead = Item("MeadTasty", ItemDrop.ItemData.ItemType.Consumable, new Color(0.9f, 0.7f, 0.2f));
            ItemDrop.ItemData.SharedData food = mead.GetComponent<ItemDrop>().m_itemData.m_shared;
            food.m_food = 10f;
            food.m_foodStamina = 40f;
            db.m_items.Add(mead);
            // Each tier's DefaultIngredients is read as comma-separated Name:amount pairs, e.g.
            // "A:2,B:3" gives A and B; Distinct adds a name shared by several tiers only once.
            foreach (string ingredient in BrewTiers.All.SelectMany(tier => tier.DefaultIngredients.Split(',')).Select(pair => pair.Split(':')[0]).Distinct())
            {
                db.m_items.Add(Item(ingredient, ItemDrop.ItemData.ItemType.Material, null));
            }
            // With the player's default comfort level of 1, Rested lasts 300 + 0 × 60 = 300 s.
            SE_Rested rested = ScriptableObject.CreateInstance<SE_Rested>();
            rested.name = "Rested";
            rested.m_baseTTL = 300f;
            rested.m_TTLPerComfortLevel = 60f;
            // Its m_ttl stays 0, so IsDone never ends it.
            StatusEffect campFire = ScriptableObject.CreateInstance<StatusEffect>();
            campFire.name = "CampFire";
            db.m_StatusEffects.AddRange(new[] { rested, campFire });

            GameObject cauldron = new GameObject("piece_cauldron");
            cauldron.AddComponent<Piece>();
            cauldron.AddComponent<CraftingStation>();
            GameObject fermenter = new GameObject("fermenter");
            fermenter.AddComponent<Piece>();
            Fermenter = fermenter.AddComponent<Fermenter>();

            Plugin = new GameObject("BepInEx_Manager").AddComponent<RestedBrewsPlugin>();
            // Pieces reach PrefabManager before ObjectDBReady, which fetches "fermenter" by name
            // for the conversions.
            PrefabManager.Instance.VanillaPrefabsAvailable(cauldron, fermenter);
            ItemManager.Instance.ObjectDBReady();
            Player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = Player;
        }

        private static GameObject Item(string name, ItemDrop.ItemData.ItemType type, Color? color)
        {
            GameObject item = new GameObject(name);
            ItemDrop drop = item.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_itemType = type;
            if (color != null)
            {
                item.AddComponent<Renderer>().sharedMaterials = new[] { new Material { name = name + "_mat", color = color.Value } };
            }
            return item;
        }

        public static bool Drink(BrewTier tier)
        {
            return Player.ConsumeItem(ObjectDB.instance.GetItemPrefab(tier.PotionPrefab).GetComponent<ItemDrop>().m_itemData);
        }

        // Lets the given seconds pass in one-second frames.
        public static void Pass(int seconds)
        {
            for (int i = 0; i < seconds; i++)
            {
                Player.GetSEMan().Update(1f);
            }
        }

        public static float RestedMinutesLeft()
        {
            StatusEffect rested = Player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);
            // For example, a 300 s Rested after 60 s gives 240 / 60 = 4 minutes.
            return rested == null ? 0f : rested.GetRemaningTime() / 60f;
        }
    }
}
