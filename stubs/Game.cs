// Stand-in for the game's own types: a plain stand-in with the data the plug-in reads and writes,
// the item database and the player's knowledge of items and recipes. There is no world, combat or
// crafting behind it.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public HitData.DamageTypes m_damages;
            public float m_attackForce;
            public Attack? m_attack;
            public int m_maxQuality = 1;
            public float m_scaleByQuality;
            public EffectList? m_triggerEffect;
        }
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_pierce;
        public float m_chop;
    }
}

public class Attack
{
    public float m_reloadTime;
    public float m_projectileVel;
    public float m_projectileVelMin;
    public float m_recoilPushback;
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public class EffectData
    {
        public GameObject? m_prefab;
        public bool m_enabled = true;
        public bool m_attach;
    }
}

public class ZSFX : MonoBehaviour
{
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
}

public class Recipe
{
    public ItemDrop? m_item;
    public bool m_enabled = true;
    public string m_craftingStation = "";
    public int m_minStationLevel = 1;
    public Requirement[] m_resources = new Requirement[0];

    public class Requirement
    {
        public string m_resItem = "";
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
    }
}

public class ObjectDB
{
    public static ObjectDB? instance;

    public List<Recipe> m_recipes = new();

    public Recipe? GetRecipe(ItemDrop.ItemData item) =>
        m_recipes.FirstOrDefault(recipe => recipe.m_item?.m_itemData.m_shared.m_name == item.m_shared.m_name);
}

public class Player
{
    /// <summary>The character that this game instance controls.</summary>
    public static Player? m_localPlayer;

    /// <summary>Item names the player has met, filled from the save when the character loads.</summary>
    public readonly HashSet<string> m_knownMaterial = new();

    /// <summary>Names of the items whose recipes the player knows.</summary>
    public readonly HashSet<string> m_knownRecipes = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownItem(ItemDrop.ItemData item)
    {
        m_knownMaterial.Add(item.m_shared.m_name);
    }

    public bool IsKnownMaterial(string name) => m_knownMaterial.Contains(name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
    }

    public bool IsOwner() => this == m_localPlayer;

    public void UpdateKnownRecipesList()
    {
        foreach (var recipe in ObjectDB.instance?.m_recipes ?? new List<Recipe>())
        {
            if (recipe.m_enabled && recipe.m_item != null)
            {
                m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
            }
        }
    }
}
