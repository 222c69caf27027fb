// Stand-in for the game's own types (global namespace): only the members that Rested Brews, its Jotunn stand-in and the example host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    private SEMan m_seman;

    protected virtual void Awake()
    {
        m_seman = new SEMan(this);
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    /// <summary>
    /// Prints to the console here; the game shows the message on the player's HUD.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg)
    {
        Console.WriteLine("[HUD " + type + "] " + msg);
    }
}

public class Player : Character
{
    public static Player m_localPlayer;

    public int m_comfortLevel = 1;

    /// <summary>
    /// Only the item type is checked here; the game also refuses other cases, such as food the
    /// player is too full to eat.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanConsumeItem(ItemDrop.ItemData item)
    {
        return item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable;
    }

    /// <summary>
    /// This stub only starts the item's consume status effect; it adds no food and takes nothing
    /// from an inventory, as the game's version does.
    /// </summary>
    public bool ConsumeItem(ItemDrop.ItemData item)
    {
        if (!CanConsumeItem(item))
        {
            return false;
        }
        GetSEMan().AddStatusEffect(item.m_shared.m_consumeStatusEffect, resetTime: true);
        return true;
    }
}

public class SEMan
{
    /// <summary>
    /// Uses plain GetHashCode, which can differ between runs; the game hashes these names with its
    /// own stable string hash.
    /// </summary>
    public static readonly int s_statusEffectRested = "Rested".GetHashCode();
    public static readonly int s_statusEffectCampFire = "CampFire".GetHashCode();

    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character)
    {
        m_character = character;
    }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false)
    {
        StatusEffect effect = ObjectDB.instance.GetStatusEffect(nameHash);
        return effect == null ? null : AddStatusEffect(effect, resetTime);
    }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false)
    {
        StatusEffect running = GetStatusEffect(statusEffect.NameHash());
        if (running != null)
        {
            if (resetTime)
            {
                running.ResetTime();
            }
            return running;
        }
        StatusEffect copy = statusEffect.Clone();
        m_statusEffects.Add(copy);
        copy.Setup(m_character);
        return copy;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        return m_statusEffects.FirstOrDefault(effect => effect.NameHash() == nameHash);
    }

    public bool HaveStatusEffect(int nameHash)
    {
        return GetStatusEffect(nameHash) != null;
    }

    public void RemoveStatusEffect(int nameHash)
    {
        m_statusEffects.RemoveAll(effect => effect.NameHash() == nameHash);
    }

    public void Update(float dt)
    {
        foreach (StatusEffect effect in m_statusEffects.ToList())
        {
            effect.UpdateStatusEffect(dt);
        }
        m_statusEffects.RemoveAll(effect => effect.IsDone());
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public float m_ttl;
    protected float m_time;

    public int NameHash()
    {
        return name.GetHashCode();
    }

    public StatusEffect Clone()
    {
        return (StatusEffect)MemberwiseClone();
    }

    public virtual void Setup(Character character)
    {
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public float GetRemaningTime()
    {
        return m_ttl - m_time;
    }

    public void ResetTime()
    {
        m_time = 0f;
    }

    public bool IsDone()
    {
        return m_ttl > 0f && m_time > m_ttl;
    }
}

public class SE_Rested : StatusEffect
{
    public float m_baseTTL = 300f;
    public float m_TTLPerComfortLevel = 60f;

    public override void Setup(Character character)
    {
        base.Setup(character);
        int comfort = character is Player player ? player.m_comfortLevel : 1;
        m_ttl = m_baseTTL + (comfort - 1) * m_TTLPerComfortLevel;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name)
    {
        return m_items.FirstOrDefault(item => item.name == name);
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        return m_StatusEffects.FirstOrDefault(effect => effect.NameHash() == nameHash);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    internal override Component CloneFor(GameObject owner)
    {
        ItemDrop copy = (ItemDrop)base.CloneFor(owner);
        copy.m_itemData = m_itemData.Clone();
        copy.m_itemData.m_shared = m_itemData.m_shared.Clone();
        return copy;
    }

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        internal ItemData Clone()
        {
            return (ItemData)MemberwiseClone();
        }

        public enum ItemType
        {
            Material,
            Consumable,
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public StatusEffect m_consumeStatusEffect;
            public Sprite[] m_icons = new Sprite[0];

            internal SharedData Clone()
            {
                return (SharedData)MemberwiseClone();
            }
        }
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public bool m_recover;
    }
}

public class CraftingStation : MonoBehaviour
{
}

public class Fermenter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems;
    }
}

public static class MessageHud
{
    public enum MessageType
    {
        Center,
    }
}
