/*
 * Defines the wooden crossbow as a clone of the vanilla arbalest, with its own recipe,
 * config-driven stats, icon, wood material and rebuilt firing sounds. Register builds and adds the
 * item once vanilla prefabs exist. Its recipe starts disabled and is enabled later by
 * UnlockRecipeForPlayer. Register and ApplyConfigStats share ConfigureItemStats, which keeps the
 * arbalest's original attack values in static fields so multipliers always act on those originals.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System.Collections.Generic;
using UnityEngine;
using WoodenCrossbow.Utilities;

namespace WoodenCrossbow.Items
{
    internal class WoodenCrossbowItem
    {
        public const string ItemName = "WoodenCrossbow";
        
        // Item name tokens that unlock the recipe once known
        public static readonly HashSet<string> UnlockTriggerTokens = new()
        {
            "$item_crossbow_arbalest",
            "$item_crossbow_ripper",
            "$item_crossbow_gold",
            "$item_crossbow_bloodlightning_gold",
            "$item_crossbow_frostfire_gold"
        };

        private const string BaseBowAudioPrefab = "BowFineWood";
        private const float CrossbowSnapVolume = 0.4f;
        private const float BowReleaseVolume = 0.6f;

        /// <summary>
        /// These hold the original attack values of the cloned prefab, captured on the first stats
        /// pass and reused afterwards. Without them, a second pass would multiply an already scaled
        /// value.
        /// </summary>
        private static float? _baseReloadTime;
        private static float? _baseProjectileVel;
        private static float? _baseProjectileVelMin;

        public static void Register()
        {
            var itemConfig = CreateItemConfig();
            var customItem = new CustomItem(ItemName, "CrossbowArbalest", itemConfig);

            // The recipe is switched off so the item cannot be crafted until the player knows a
            // trigger item.
            if (customItem.Recipe != null)
            {
                customItem.Recipe.Recipe.m_enabled = false;
            }

            ConfigureItemStats(customItem.ItemDrop);

            // Loading the icon using our AssetHelper utility
            Sprite? customIcon = AssetHelper.LoadSpriteFromFile("Assets/WoodenCrossbow_icon.png");
            if (customIcon != null)
            {
                customItem.ItemDrop.m_itemData.m_shared.m_icons = new[] { customIcon };
            }

            MaterialHelper.ApplyWoodenWeaponsMaterial(customItem.ItemPrefab);

            ItemManager.Instance.AddItem(customItem);

            // Audio is configured only after the item is added and its prefab can be looked up by
            // name. If the lookup fails, the crossbow keeps the cloned arbalest sounds.
            var crossbowPrefab = PrefabManager.Instance.GetPrefab(ItemName);
            if (crossbowPrefab != null && crossbowPrefab.TryGetComponent(out ItemDrop itemDrop))
            {
                AudioHelper.ConfigureWeaponAudio(itemDrop, BaseBowAudioPrefab, CrossbowSnapVolume, BowReleaseVolume);
            }
        }

        private static ItemConfig CreateItemConfig()
        {
            var config = new ItemConfig
            {
                Name = "$item_woodencrossbow",
                Description = "$item_crossbow_arbalest_description",
                CraftingStation = CraftingStations.Workbench,
                MinStationLevel = 1
            };

            config.AddRequirement("Wood", 10, 1);
            config.AddRequirement("FineWood", 5, 1);
            config.AddRequirement("YggdrasilWood", 2, 1);
            config.AddRequirement("Root", 2, 1);
            return config;
        }

        private static void ConfigureItemStats(ItemDrop itemDrop)
        {
            // Returns silently when the shared data is missing, leaving the prefab's stats as they
            // were.
            if (itemDrop?.m_itemData?.m_shared == null)
            {
                return;
            }

            var shared = itemDrop.m_itemData.m_shared;

            // Pulling stats from the configuration
            shared.m_damages.m_pierce = Configurations.CrossbowConfig.PierceDamage.Value;
            // Chop damage is cleared, while pierce damage comes from config.
            shared.m_damages.m_chop = 0f;
            shared.m_attackForce = Configurations.CrossbowConfig.KnockbackForce.Value;

            if (shared.m_attack != null)
            {
                // ??= keeps the first value seen. For example, a base reload of 2 with multiplier
                // 0.7 gives 1.4, and a later change to 0.5 gives 1.0 rather than 0.7.
                _baseReloadTime ??= shared.m_attack.m_reloadTime;
                _baseProjectileVel ??= shared.m_attack.m_projectileVel;
                _baseProjectileVelMin ??= shared.m_attack.m_projectileVelMin;

                shared.m_attack.m_recoilPushback = Configurations.CrossbowConfig.RecoilPushbackForce.Value;
                shared.m_attack.m_reloadTime = _baseReloadTime.Value * Configurations.CrossbowConfig.ReloadTimeMultiplier.Value;
                shared.m_attack.m_projectileVel = _baseProjectileVel.Value * Configurations.CrossbowConfig.ProjectileVelocityMultiplier.Value;
                // The maximum and minimum bolt speeds use the same multiplier, so their ratio is
                // kept.
                shared.m_attack.m_projectileVelMin = _baseProjectileVelMin.Value * Configurations.CrossbowConfig.ProjectileVelocityMultiplier.Value;
            }

            // A single quality level with no per-level scaling means the item cannot be upgraded,
            // and the configured values are its final stats.
            shared.m_maxQuality = 1;
            shared.m_scaleByQuality = 0f;
        }

        /// <summary>
        /// Called from the config change handlers. Does nothing until the crossbow prefab has been
        /// registered.
        /// </summary>
        public static void ApplyConfigStats()
        {
            var prefab = PrefabManager.Instance.GetPrefab(ItemName);
            if (prefab != null && prefab.TryGetComponent(out ItemDrop itemDrop))
            {
                ConfigureItemStats(itemDrop);
            }
        }

        /// <summary>
        /// Enables the crossbow recipe held by ObjectDB and has the player rebuild its known
        /// recipes so the change shows up. Nothing happens if the item, the player or the recipe
        /// cannot be found.
        /// </summary>
        public static void UnlockRecipeForPlayer(Player player)
        {
            var customItem = ItemManager.Instance.GetItem(ItemName);
            if (customItem?.ItemDrop == null || player == null)
            {
                return;
            }

            var recipe = ObjectDB.instance?.GetRecipe(customItem.ItemDrop.m_itemData);
            if (recipe != null)
            {
                recipe.m_enabled = true;
                player.UpdateKnownRecipesList();
            }
        }
    }
}
