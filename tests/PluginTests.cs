/*
 * Tests the plug-in end to end through the host example. The fixture writes a config file as a
 * user would, then loads the plug-in and starts the game once for the whole class, because xUnit
 * shares one IClassFixture instance among the class's tests. The tests cover the config entries,
 * the cloned crossbow's stats, materials and sounds, live setting changes, recipe unlocking,
 * translations and two helpers. Since prefabs, entries and the recipe are shared, each test resets
 * what it depends on or reads current values instead of constants.
 */
using Jotunn.Managers;
using UnityEngine;
using WoodenCrossbow.Utilities;
using Xunit;

namespace WoodenCrossbow.Tests;

/// <summary>Loads the plug-in once, as the host example does, after a user has edited its config file.</summary>
public sealed class LoadedPlugin
{
    public const string ConfigPath = "BepInEx/config/com.bridanor.WoodenCrossbow.cfg";

    public LoadedPlugin()
    {
        Directory.CreateDirectory("BepInEx/config");
        // The file is written before loading because ConfigFile reads it only in its constructor.
        // The expected 200 shows that 500 lies above the Pierce Damage range and is clamped, while
        // 12.5 is kept as written.
        File.WriteAllText(ConfigPath, "[Stats]\nPierce Damage = 500\nKnockback Force = 12.5\n");
        Plugin = Host.LoadPlugin();
        Host.StartGame();
    }

    public BepInEx.BaseUnityPlugin Plugin { get; }
}

public sealed class PluginTests : IClassFixture<LoadedPlugin>
{
    private readonly LoadedPlugin _loaded;

    public PluginTests(LoadedPlugin loaded)
    {
        _loaded = loaded;
        // xUnit creates a new test class object for each test, so the shared recipe starts locked
        // every time, whatever an earlier test unlocked.
        Host.WoodenCrossbowRecipe().m_enabled = false;
    }

    private BepInEx.Configuration.ConfigEntryBase Entry(string key) => _loaded.Plugin.Config.Single(e => e.Key == key);

    /// <summary>
    /// The cast unboxes the value, so it works only for entries whose type is float.
    /// </summary>
    private float Value(string key) => (float)Entry(key).BoxedValue!;

    private static ItemDrop.ItemData.SharedData Shared(string prefabName) =>
        PrefabManager.Instance.GetPrefab(prefabName)!.GetComponent<ItemDrop>().m_itemData.m_shared;

    [Fact]
    public void Loading_writes_the_six_entries_and_uses_the_file_values_clamped()
    {
        // Setting lines are the ones that contain " = " and do not start with "#". Save writes
        // them grouped by section in binding order, which is the order expected below.
        var keys = File.ReadAllLines(LoadedPlugin.ConfigPath).Where(l => !l.StartsWith("#") && l.Contains(" = ")).Select(l => l.Split(" = ")[0]);

        Assert.Equal(new[] { "RestartWarning", "Pierce Damage", "Knockback Force", "Recoil Pushback Force", "Reload Time Multiplier", "Projectile Velocity Multiplier" }, keys);
        Assert.Equal(12.5f, Value("Knockback Force"));
        Assert.Equal(200f, Value("Pierce Damage"));
    }

    [Fact]
    public void Registering_clones_the_arbalest_with_config_stats_wood_material_sounds_and_locked_recipe()
    {
        var prefab = PrefabManager.Instance.GetPrefab(Host.ItemName)!;
        var shared = Shared(Host.ItemName);
        var arbalest = Shared("CrossbowArbalest");

        Assert.Equal("$item_woodencrossbow", shared.m_name);
        // The expected values are read from the entries rather than written as constants. The
        // setting-change test alters some entries on the shared fixture, and the tests run in no
        // fixed order.
        Assert.Equal((Value("Pierce Damage"), 0f, Value("Knockback Force"), Value("Recoil Pushback Force")),
            (shared.m_damages.m_pierce, shared.m_damages.m_chop, shared.m_attackForce, shared.m_attack!.m_recoilPushback));
        Assert.Equal(arbalest.m_attack!.m_reloadTime * Value("Reload Time Multiplier"), shared.m_attack.m_reloadTime);
        Assert.Equal(arbalest.m_attack.m_projectileVel * Value("Projectile Velocity Multiplier"), shared.m_attack.m_projectileVel);
        Assert.Equal(arbalest.m_attack.m_projectileVelMin * Value("Projectile Velocity Multiplier"), shared.m_attack.m_projectileVelMin);
        Assert.Equal(1, shared.m_maxQuality);
        Assert.Equal("WoodenCrossbow_icon", shared.m_icons.Single().name);
        Assert.Equal(new[] { "sword_wood_mat", "arbalest_spark_mat" }, prefab.GetComponentsInChildren<Renderer>(true).Select(r => r.sharedMaterial.name));

        var effects = shared.m_triggerEffect!.m_effectPrefabs.Select(e => e.m_prefab!).ToArray();
        // The vanilla fire vfx is kept and the two sounds are new objects. The expected volumes
        // follow from the factors: 1 × 0.4 = 0.4 for the arbalest's AudioSource, and 0.8 × 0.6 up
        // to 1 × 0.6 for the bow's ZSFX.
        Assert.Equal(new[] { "vfx_arbalest_fire", "SFX_item_woodencrossbow_Original_40", "SFX_item_woodencrossbow_Bow_60" }, effects.Select(e => e.name));
        Assert.Equal(0.4f, effects[1].GetComponent<AudioSource>().volume);
        Assert.Equal((0.8f * 0.6f, 0.6f), (effects[2].GetComponent<ZSFX>().m_minVol, effects[2].GetComponent<ZSFX>().m_maxVol));

        // The vanilla prefabs keep their own sounds, stats and materials.
        Assert.Equal(1f, arbalest.m_triggerEffect!.m_effectPrefabs[0].m_prefab!.GetComponent<AudioSource>().volume);
        // Instantiate keeps references to other objects, so a clone's effect entries would point
        // at the same sound objects as the vanilla prefabs. These checks catch any volume that was
        // edited in place.
        var bowSound = Shared("BowFineWood").m_triggerEffect!.m_effectPrefabs[0].m_prefab!.GetComponent<ZSFX>();
        Assert.Equal((0.8f, 1f), (bowSound.m_minVol, bowSound.m_maxVol));
        Assert.Equal((104f, 2.5f, 2), (arbalest.m_damages.m_pierce, arbalest.m_attack.m_reloadTime, arbalest.m_triggerEffect.m_effectPrefabs.Length));
        Assert.Equal("arbalest_mat", PrefabManager.Instance.GetPrefab("CrossbowArbalest")!.GetComponent<MeshRenderer>().sharedMaterial.name);

        var recipe = Host.WoodenCrossbowRecipe();
        Assert.False(recipe.m_enabled);
        Assert.Equal(("piece_workbench", 1), (recipe.m_craftingStation, recipe.m_minStationLevel));
        Assert.Equal(new[] { ("Wood", 10), ("FineWood", 5), ("YggdrasilWood", 2), ("Root", 2) }, recipe.m_resources.Select(r => (r.m_resItem, r.m_amount)));
    }

    [Fact]
    public void A_setting_change_reaches_the_registered_prefab_without_compounding()
    {
        var shared = Shared(Host.ItemName);

        Entry("Recoil Pushback Force").SetSerializedValue("4");
        // Setting 2 and then 0.5 must give the arbalest's 2.5 s × 0.5 = 1.25 s. Compounding would
        // instead apply 0.5 to the 5 s left by the first change and give 2.5 s.
        Entry("Reload Time Multiplier").SetSerializedValue("2");
        Entry("Reload Time Multiplier").SetSerializedValue("0.5");

        Assert.Equal(4f, shared.m_attack!.m_recoilPushback);
        Assert.Equal(Shared("CrossbowArbalest").m_attack!.m_reloadTime * 0.5f, shared.m_attack.m_reloadTime);
    }

    [Fact]
    public void Picking_up_a_listed_crossbow_unlocks_the_recipe()
    {
        var player = Host.Spawn(true);

        // Knowing an item that is not a listed crossbow leaves the recipe locked.
        Host.PickUp(player, "$item_wood");
        Assert.False(Host.WoodenCrossbowRecipe().m_enabled);

        Host.PickUp(player, "$item_crossbow_ripper");
        Assert.True(Host.WoodenCrossbowRecipe().m_enabled);
        Assert.Contains("$item_woodencrossbow", player.m_knownRecipes);
    }

    [Fact]
    public void Spawning_unlocks_the_recipe_only_for_the_local_player_that_knows_a_listed_crossbow()
    {
        // A non-local player that knows the arbalest changes nothing. Only the spawn stored as
        // Player.m_localPlayer unlocks the recipe.
        Host.Spawn(false, "$item_crossbow_arbalest");
        Assert.False(Host.WoodenCrossbowRecipe().m_enabled);

        var player = Host.Spawn(true, "$item_crossbow_arbalest");
        Assert.True(Host.WoodenCrossbowRecipe().m_enabled);
        Assert.Contains("$item_woodencrossbow", player.m_knownRecipes);
    }

    [Fact]
    public void The_name_is_given_in_English_and_Czech()
    {
        var localization = LocalizationManager.Instance.GetLocalization();

        Assert.Equal("Wooden Crossbow", localization.Localize("$item_woodencrossbow", "English"));
        Assert.Equal("Dřevěná kuše", localization.Localize("$item_woodencrossbow", "Czech"));
    }

    [Fact]
    public void A_missing_icon_file_gives_no_sprite()
    {
        Assert.Null(AssetHelper.LoadSpriteFromFile("Assets/missing_icon.png"));
    }

    [Fact]
    public void A_bow_prefab_that_cannot_be_found_leaves_the_trigger_effects_as_they_were()
    {
        // Working on a clone leaves the shared arbalest untouched. Assert.Same then checks that
        // the very same effect list object remains, not merely one with equal contents.
        var copy = PrefabManager.Instance.CreateClonedPrefab("ArbalestCopy", PrefabManager.Instance.GetPrefab("CrossbowArbalest")!);
        var itemDrop = copy.GetComponent<ItemDrop>();
        var effects = itemDrop.m_itemData.m_shared.m_triggerEffect;

        AudioHelper.ConfigureWeaponAudio(itemDrop, "NoSuchBow", 0.4f, 0.6f);

        Assert.Same(effects, itemDrop.m_itemData.m_shared.m_triggerEffect);
    }
}
