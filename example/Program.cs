// The host's part, played by hand: BepInEx's loader starts the plug-in, then the game lays out the
// vanilla prefabs it reads, spawns the local player and hands it picked-up items. Not part of the
// plug-in. Run from the repository root; see README.md for the arguments.
using System.Globalization;
using System.Reflection;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;

// Drives the plug-in as the game would, from the command line: the arguments become a language,
// item names the save already knows, Key=value settings and items to pick up. Host loads the
// plug-in before it builds the item database and vanilla prefabs and raises
// OnVanillaPrefabsAvailable, so anything Awake attaches to that event is in place when it fires.
// The invariant culture keeps printed numbers such as 2.5 from taking a local decimal comma.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var language = "English";
var settings = new List<string[]>();
var known = new List<string>();
var pickUps = new List<string>();
foreach (var arg in args)
{
    // The prefixes are tested before the general '=' case, so lang=Czech sets the language instead
    // of becoming a setting. Pierce Damage=150 becomes ["Pierce Damage", "150"], and Split with a
    // count of 2 leaves any further '=' in the value. A bare token such as $item_crossbow_ripper
    // is an item to pick up.
    if (arg.StartsWith("lang="))
    {
        language = arg["lang=".Length..];
    }
    else if (arg.StartsWith("known="))
    {
        known.Add(arg["known=".Length..]);
    }
    else if (arg.Contains('='))
    {
        settings.Add(arg.Split('=', 2));
    }
    else
    {
        pickUps.Add(arg);
    }
}

var plugin = Host.LoadPlugin();
Host.StartGame();
Console.WriteLine(Host.Describe(language));
if (settings.Count > 0)
{
    foreach (var setting in settings)
    {
        // The key must match exactly one entry's Key, or Single throws. The text goes through
        // SetSerializedValue, which clamps it to the entry's range, logs and ignores text that
        // raises a FormatException, and saves the file when the value changes.
        plugin.Config.Single(entry => entry.Key == setting[0]).SetSerializedValue(setting[1]);
    }

    Console.WriteLine(Host.Describe(language));
}

var player = Host.Spawn(true, known.ToArray());
Console.WriteLine($"After spawn: {Host.RecipeState(player)}");
foreach (var token in pickUps)
{
    Host.PickUp(player, token);
    Console.WriteLine($"After picking up {token}: {Host.RecipeState(player)}");
}

public static class Host
{
    /// <summary>
    /// The plug-in registers its crossbow prefab under this name, and every lookup below needs that
    /// prefab to exist.
    /// </summary>
    public const string ItemName = "WoodenCrossbow";

    /// <summary>As BepInEx's loader: creates the [BepInPlugin] class of WoodenCrossbow.dll and calls its Awake.</summary>
    public static BaseUnityPlugin LoadPlugin()
    {
        var pluginType = Assembly.Load("WoodenCrossbow").GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
        var info = pluginType.GetCustomAttribute<BepInPlugin>()!;
        Console.WriteLine($"[Info   :BepInEx] Loading [{info.Name} {info.Version}]");
        // Creating the instance runs BaseUnityPlugin's constructor, which opens the config file
        // named after the plug-in's GUID before Awake runs.
        var plugin = (BaseUnityPlugin)Activator.CreateInstance(pluginType)!;
        // Awake is found whether it is public or not. A plug-in without one makes the ! hide a
        // null, and the call throws NullReferenceException.
        pluginType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(plugin, null);
        return plugin;
    }

    /// <summary>As the game: the item database and the vanilla prefabs the plug-in reads, then Jotunn's event.</summary>
    public static void StartGame()
    {
        // The database must exist before the event at the end, because ItemManager.AddItem adds a
        // recipe only when ObjectDB.instance is set.
        ObjectDB.instance = new ObjectDB();

        var arbalest = new GameObject("CrossbowArbalest");
        var shared = arbalest.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_crossbow_arbalest";
        shared.m_damages.m_pierce = 104f;
        shared.m_attackForce = 20f;
        shared.m_icons = new[] { new Sprite { name = "crossbow_arbalest", width = 64, height = 64 } };
        shared.m_attack = new Attack { m_reloadTime = 2.5f, m_projectileVel = 200f, m_projectileVelMin = 2f, m_recoilPushback = 3f };
        var arbalestSound = new GameObject("sfx_arbalest_fire");
        arbalestSound.AddComponent<AudioSource>().volume = 1f;
        shared.m_triggerEffect = new EffectList
        {
            m_effectPrefabs = new[] { Effect(arbalestSound), Effect(new GameObject("vfx_arbalest_fire")) }
        };
        // This prefab has two renderers. The tests expect the registered crossbow's mesh renderer
        // to end up with the wooden sword's material, while its particle renderer keeps
        // arbalest_spark_mat.
        arbalest.AddComponent<MeshRenderer>().sharedMaterial = new Material("arbalest_mat");
        arbalest.AddComponent<ParticleSystemRenderer>().sharedMaterial = new Material("arbalest_spark_mat");

        var sword = new GameObject("SwordWood");
        sword.AddComponent<MeshRenderer>().sharedMaterial = new Material("sword_wood_mat");

        var bow = new GameObject("BowFineWood");
        var bowSound = new GameObject("sfx_bow_fire");
        var bowSfx = bowSound.AddComponent<ZSFX>();
        bowSfx.m_minVol = 0.8f;
        bowSfx.m_maxVol = 1f;
        bow.AddComponent<ItemDrop>().m_itemData.m_shared.m_triggerEffect = new EffectList { m_effectPrefabs = new[] { Effect(bowSound) } };

        // Only these three prefabs are registered; the sound and effect objects are reached only
        // through the effect lists. AddPrefab keeps the first prefab of each name, so calling
        // StartGame twice leaves the earlier prefabs in place.
        foreach (var prefab in new[] { arbalest, sword, bow })
        {
            PrefabManager.Instance.AddPrefab(prefab);
        }

        PrefabManager.InvokeOnVanillaPrefabsAvailable();
    }

    private static EffectList.EffectData Effect(GameObject prefab) => new() { m_prefab = prefab, m_enabled = true };

    /// <summary>As the game: the character loads with the items its save knows; the local one is this game's own.</summary>
    public static Player Spawn(bool local, params string[] knownItems)
    {
        var player = new Player();
        player.m_knownMaterial.UnionWith(knownItems);
        // Only the local player goes into Player.m_localPlayer, which IsOwner compares against. A
        // later local spawn replaces the earlier one.
        if (local)
        {
            Player.m_localPlayer = player;
        }

        player.OnSpawned();
        return player;
    }

    /// <summary>
    /// The item carries only its name token, such as $item_crossbow_ripper, which AddKnownItem adds
    /// to m_knownMaterial.
    /// </summary>
    public static void PickUp(Player player, string itemToken) =>
        player.AddKnownItem(new ItemDrop.ItemData { m_shared = { m_name = itemToken } });

    /// <summary>
    /// ObjectDB.GetRecipe returns the first recipe whose item has the same m_name as the registered
    /// prefab's item. If no such recipe exists, the result is null despite the !.
    /// </summary>
    public static Recipe WoodenCrossbowRecipe() =>
        ObjectDB.instance!.GetRecipe(PrefabManager.Instance.GetPrefab(ItemName)!.GetComponent<ItemDrop>().m_itemData)!;

    public static string RecipeState(Player player) =>
        $"recipe enabled {WoodenCrossbowRecipe().m_enabled}, known by the player {player.m_knownRecipes.Contains("$item_woodencrossbow")}";

    /// <summary>The registered Wooden Crossbow as a player meets it, with names shown in the language.</summary>
    public static string Describe(string language)
    {
        var localization = LocalizationManager.Instance.GetLocalization();
        var prefab = PrefabManager.Instance.GetPrefab(ItemName)!;
        var shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        var attack = shared.m_attack!;
        var icon = shared.m_icons.FirstOrDefault();
        var recipe = WoodenCrossbowRecipe();
        return string.Join(Environment.NewLine,
            $"{localization.Localize(shared.m_name, language)} ({prefab.name})",
            $"  pierce {shared.m_damages.m_pierce}, chop {shared.m_damages.m_chop}, knockback {shared.m_attackForce}, recoil {attack.m_recoilPushback}",
            $"  reload {attack.m_reloadTime} s, projectile velocity {attack.m_projectileVel} (min {attack.m_projectileVelMin}), max quality {shared.m_maxQuality}",
            $"  icon {(icon == null ? "none" : $"{icon.name} {icon.width}x{icon.height}")}",
            $"  materials: {string.Join(", ", prefab.GetComponentsInChildren<Renderer>(true).Select(r => $"{r.GetType().Name} {r.sharedMaterial.name}"))}",
            $"  trigger effects: {string.Join(", ", shared.m_triggerEffect!.m_effectPrefabs.Select(e => DescribeEffect(e.m_prefab!)))}",
            $"  recipe at {recipe.m_craftingStation} level {recipe.m_minStationLevel}: "
                + string.Join(", ", recipe.m_resources.Select(r => $"{r.m_resItem} {r.m_amount} (+{r.m_amountPerLevel} a level)")),
            $"  recipe enabled {recipe.m_enabled}");
    }

    private static string DescribeEffect(GameObject effect)
    {
        // AudioSource volumes are listed before ZSFX ranges, so sfx_bow_fire prints as
        // "sfx_bow_fire (volume 0.8-1)". An object with neither kind of component prints only its
        // name.
        var volumes = effect.GetComponentsInChildren<AudioSource>(true).Select(s => $"volume {s.volume}")
            .Concat(effect.GetComponentsInChildren<ZSFX>(true).Select(s => $"volume {s.m_minVol}-{s.m_maxVol}"));
        return $"{effect.name}{string.Concat(volumes.Select(v => $" ({v})"))}";
    }
}
