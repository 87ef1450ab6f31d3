/*
 * BepInEx plugin entry point that depends on Jotunn. On load it sets up config, localization and
 * Harmony patches, and it registers the crossbow once vanilla prefabs are available. The network
 * attribute requires every connected player to have the mod at a matching minor version.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using WoodenCrossbow.Configurations;
using WoodenCrossbow.Localizations;
using WoodenCrossbow.Utilities;

namespace WoodenCrossbow
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class WoodenCrossbow : BaseUnityPlugin
    {
        public const string PluginGUID = "com.bridanor.WoodenCrossbow";
        public const string PluginName = "WoodenCrossbow";
        public const string PluginVersion = "1.0.3";
        public static CustomLocalization Localization = LocalizationManager.Instance.GetLocalization();

        private void Awake()
        {
            Jotunn.Logger.LogInfo($"{PluginName} v{PluginVersion} has landed!");

            // Config entries are bound before the callbacks are attached, because the callbacks
            // dereference them.
            CrossbowConfig.CreateConfigValues(Config);
            CrossbowConfig.RegisterChangeCallbacks();

            ModLocalizationManager.Init();

            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailable;
            new Harmony(PluginGUID).PatchAll();
        }

        private void OnVanillaPrefabsAvailable()
        {
            // The handler unsubscribes itself, so the item is registered only the first time the
            // event fires.
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailable;
            Items.WoodenCrossbowItem.Register();
        }
    }
}
