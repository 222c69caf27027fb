// Small working replacement for the Jotunn modding library: registers items, recipes, status effects and fermenter conversions into ObjectDB, stores translations and applies the server's admin-only config.
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConfigurationManagerAttributes
{
    public bool IsAdminOnly;
}

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod,
    }

    public enum VersionStrictness
    {
        Minor,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// The arguments are ignored here; Jotunn uses them to refuse clients whose mod or version
        /// does not match.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
        }
    }
}

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name;
        public string Description;
        public string CraftingStation;
        public int MinStationLevel = 1;
        public bool Enabled = true;
        internal readonly List<KeyValuePair<string, int>> Requirements = new List<KeyValuePair<string, int>>();

        public void AddRequirement(string item, int amount)
        {
            Requirements.Add(new KeyValuePair<string, int>(item, amount));
        }
    }

    public class ConversionConfig
    {
        public string FromItem;
        public string ToItem;
    }

    public class FermenterConversionConfig : ConversionConfig
    {
        public int ProducedItems;
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig Config { get; }
        public CustomRecipe Recipe { get; internal set; }

        public CustomItem(string name, string basePrefabName, ItemConfig config)
        {
            ItemPrefab = UnityEngine.Object.Instantiate(Managers.PrefabManager.Instance.GetPrefab(basePrefabName));
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_shared.m_name = config.Name;
            ItemDrop.m_itemData.m_shared.m_description = config.Description;
            Config = config;
        }
    }

    public class CustomRecipe
    {
        public Recipe Recipe { get; }

        public CustomRecipe(Recipe recipe)
        {
            Recipe = recipe;
        }
    }

    public class CustomItemConversion
    {
        public ConversionConfig Config { get; }

        public CustomItemConversion(ConversionConfig config)
        {
            Config = config;
        }
    }

    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; }

        /// <summary>
        /// fixReference is ignored; Jotunn uses it to swap mock references for the game's real
        /// objects.
        /// </summary>
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
        }
    }

    public class CustomLocalization
    {
        private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();

        public void AddTranslation(in string language, Dictionary<string, string> tokens)
        {
            foreach (KeyValuePair<string, string> token in tokens)
            {
                m_texts[language + "/" + token.Key] = token.Value;
            }
        }

        public string TryTranslate(string language, string token)
        {
            return m_texts.TryGetValue(language + "/" + token.TrimStart('$'), out string text) ? text : token;
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;

        private readonly List<GameObject> m_pieces = new List<GameObject>();

        public GameObject GetPrefab(string name)
        {
            return m_pieces.FirstOrDefault(piece => piece.name == name) ?? ObjectDB.instance?.GetItemPrefab(name);
        }

        // Host: the game has loaded its prefabs; the pieces are given here, the items live in ObjectDB.
        public void VanillaPrefabsAvailable(params GameObject[] pieces)
        {
            m_pieces.AddRange(pieces);
            OnVanillaPrefabsAvailable?.Invoke();
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        public static event Action OnItemsRegistered;

        private readonly List<CustomStatusEffect> m_effects = new List<CustomStatusEffect>();
        private readonly List<CustomItem> m_items = new List<CustomItem>();
        private readonly List<CustomItemConversion> m_conversions = new List<CustomItemConversion>();

        public void AddStatusEffect(CustomStatusEffect statusEffect)
        {
            m_effects.Add(statusEffect);
        }

        /// <summary>
        /// Duplicates are added without a check; Jotunn's AddItem returns whether the item was
        /// added and turns away invalid or already added items.
        /// </summary>
        public void AddItem(CustomItem item)
        {
            m_items.Add(item);
        }

        public void AddItemConversion(CustomItemConversion conversion)
        {
            m_conversions.Add(conversion);
        }

        // Host: ObjectDB is ready; what was added since the last call goes into it, then OnItemsRegistered is raised.
        public void ObjectDBReady()
        {
            ObjectDB db = ObjectDB.instance;
            db.m_StatusEffects.AddRange(m_effects.Select(effect => effect.StatusEffect));
            db.m_items.AddRange(m_items.Select(item => item.ItemPrefab));
            foreach (CustomItem item in m_items.Where(item => item.Config.CraftingStation != null))
            {
                Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.m_item = item.ItemDrop;
                recipe.m_craftingStation = PrefabManager.Instance.GetPrefab(item.Config.CraftingStation).GetComponent<CraftingStation>();
                recipe.m_minStationLevel = item.Config.MinStationLevel;
                recipe.m_enabled = item.Config.Enabled;
                recipe.m_resources = item.Config.Requirements
                    .Select(requirement => new Piece.Requirement { m_resItem = db.GetItemPrefab(requirement.Key)?.GetComponent<ItemDrop>(), m_amount = requirement.Value, m_recover = true })
                    .Where(requirement => requirement.m_resItem != null)
                    .ToArray();
                db.m_recipes.Add(recipe);
                item.Recipe = new CustomRecipe(recipe);
            }
            Fermenter fermenter = PrefabManager.Instance.GetPrefab("fermenter").GetComponent<Fermenter>();
            foreach (FermenterConversionConfig config in m_conversions.Select(conversion => conversion.Config).OfType<FermenterConversionConfig>())
            {
                fermenter.m_conversion.Add(new Fermenter.ItemConversion
                {
                    m_from = db.GetItemPrefab(config.FromItem).GetComponent<ItemDrop>(),
                    m_to = db.GetItemPrefab(config.ToItem).GetComponent<ItemDrop>(),
                    m_producedItems = config.ProducedItems,
                });
            }
            m_effects.Clear();
            m_items.Clear();
            m_conversions.Clear();
            OnItemsRegistered?.Invoke();
        }
    }

    public class SynchronizationManager
    {
        public static SynchronizationManager Instance { get; } = new SynchronizationManager();
        public static event EventHandler OnConfigurationSynchronized;

        // Host: the server sent its config as cfg text; only entries tagged IsAdminOnly take its values.
        public void ReceiveServerConfig(ConfigFile config, IEnumerable<string> cfgLines)
        {
            Dictionary<string, string> values = ConfigFile.Parse(cfgLines);
            foreach (ConfigEntryBase entry in config.Entries)
            {
                bool adminOnly = entry.Description.Tags.OfType<ConfigurationManagerAttributes>().Any(tag => tag.IsAdminOnly);
                if (adminOnly && values.TryGetValue(entry.Path, out string text))
                {
                    entry.SetSerializedValue(text);
                }
            }
            OnConfigurationSynchronized?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();
        public static readonly Quaternion IsometricRotation = new Quaternion();

        // No renderer here: a blank placeholder sprite named after the target.
        public Sprite Render(GameObject target, Quaternion rotation)
        {
            return new Sprite { name = target.name };
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly CustomLocalization m_localization = new CustomLocalization();

        public CustomLocalization GetLocalization()
        {
            return m_localization;
        }
    }
}
