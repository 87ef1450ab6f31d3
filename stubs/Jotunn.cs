// Stand-in for the Jotunn modding library: a small working replacement for its logger, prefab,
// item and localization managers, item configs and sprite loading. Its network compatibility
// check is declarative only: it runs when a client joins a game server, which is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    public static class Logger
    {
        public static void LogInfo(object data) => Console.WriteLine($"[Info   :Jotunn] {data}");

        public static void LogWarning(object data) => Console.WriteLine($"[Warning:Jotunn] {data}");
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        Minor
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }

        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }

    public static class AssetUtils
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>Loads a PNG file as a sprite sized from its header; null when it is not a PNG.</summary>
        public static Sprite? LoadSpriteFromFile(string spritePath)
        {
            // Here a missing file throws from File.ReadAllBytes, while Jotunn checks that the file
            // exists and returns null. Only PNG data is accepted, and only its header size is
            // read; no pixels are decoded.
            var data = File.ReadAllBytes(spritePath);
            if (data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature))
            {
                Logger.LogWarning($"Not a PNG image: {spritePath}");
                return null;
            }

            int ReadSize(int offset) => (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
            return new Sprite { name = Path.GetFileNameWithoutExtension(spritePath), width = ReadSize(16), height = ReadSize(20) };
        }
    }
}

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }

    public class ItemConfig
    {
        internal readonly List<Recipe.Requirement> Requirements = new();

        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string CraftingStation { get; set; } = "";
        public int MinStationLevel { get; set; } = 1;

        public void AddRequirement(string item, int amount, int amountPerLevel)
        {
            Requirements.Add(new Recipe.Requirement { m_resItem = item, m_amount = amount, m_amountPerLevel = amountPerLevel });
        }
    }
}

namespace Jotunn.Entities
{
    public class CustomRecipe
    {
        public CustomRecipe(Recipe recipe)
        {
            Recipe = recipe;
        }

        public Recipe Recipe { get; }
    }

    public class CustomItem
    {
        /// <summary>Clones the base prefab under the new name and builds the item's recipe from the config.</summary>
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = Managers.PrefabManager.Instance.CreateClonedPrefab(name, Managers.PrefabManager.Instance.GetPrefab(basePrefabName)!);
            var shared = ItemDrop.m_itemData.m_shared;
            shared.m_name = itemConfig.Name;
            shared.m_description = itemConfig.Description;
            if (itemConfig.Requirements.Count > 0)
            {
                Recipe = new CustomRecipe(new Recipe
                {
                    m_item = ItemDrop,
                    m_craftingStation = itemConfig.CraftingStation,
                    m_minStationLevel = itemConfig.MinStationLevel,
                    m_resources = itemConfig.Requirements.ToArray()
                });
            }
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop => ItemPrefab.GetComponent<ItemDrop>();
        public CustomRecipe? Recipe { get; }
    }

    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> _translations = new();

        public void AddTranslation(ref string language, Dictionary<string, string> translations)
        {
            if (!_translations.TryGetValue(language, out var known))
            {
                _translations[language] = known = new Dictionary<string, string>();
            }

            foreach (var pair in translations)
            {
                known[pair.Key] = pair.Value;
            }
        }

        /// <summary>Shows each $token of the text in the language, as the game does; unknown tokens stay.</summary>
        public string Localize(string text, string language) =>
            Regex.Replace(text, @"\$(\w+)", match =>
                _translations.TryGetValue(language, out var known) && known.TryGetValue(match.Groups[1].Value, out var translated)
                    ? translated
                    : match.Value);
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new();

        private readonly Dictionary<string, GameObject> _prefabs = new();

        /// <summary>Raised once the game's own prefabs can be looked up.</summary>
        public static event Action? OnVanillaPrefabsAvailable;

        /// <summary>Called by the host when its vanilla prefabs are in place.</summary>
        public static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject? GetPrefab(string name) => _prefabs.GetValueOrDefault(name);

        public GameObject CreateClonedPrefab(string name, GameObject prefab)
        {
            var clone = UnityEngine.Object.Instantiate(prefab);
            clone.name = name;
            return clone;
        }

        public void AddPrefab(GameObject prefab)
        {
            if (!_prefabs.TryAdd(prefab.name, prefab))
            {
                Logger.LogWarning($"Prefab {prefab.name} already exists, keeping the first one.");
            }
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new();

        private readonly Dictionary<string, CustomItem> _items = new();

        /// <summary>Registers the item's prefab and adds its recipe to the game's item database.</summary>
        public void AddItem(CustomItem customItem)
        {
            _items[customItem.ItemPrefab.name] = customItem;
            PrefabManager.Instance.AddPrefab(customItem.ItemPrefab);
            if (customItem.Recipe != null)
            {
                // Here the recipe goes into the database at once, and only if a database exists.
                // Jotunn keeps added items and puts them and their recipes into the game's item
                // database when the game creates it.
                ObjectDB.instance?.m_recipes.Add(customItem.Recipe.Recipe);
            }
        }

        public CustomItem? GetItem(string name) => _items.GetValueOrDefault(name);
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new();

        private readonly CustomLocalization _localization = new();

        public CustomLocalization GetLocalization() => _localization;
    }
}
