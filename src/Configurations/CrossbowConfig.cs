/*
 * Binds the crossbow's tunable stats into the plugin's BepInEx config file and re-applies them to
 * the item prefab whenever one changes. CreateConfigValues must run before
 * RegisterChangeCallbacks, because the static entries stay null until they are bound. Every change
 * handler funnels into the same full stat refresh on the crossbow prefab.
 */
using BepInEx.Configuration;

namespace WoodenCrossbow.Configurations
{
    /// <summary>
    /// Carries display hints for a configuration manager UI. Instances ride along as tags in each
    /// ConfigDescription, and a field left null sets no hint.
    /// </summary>
    public class ConfigurationManagerAttributes
    {
        public int? Order = null;
        public bool? HideSettingName = null;
        public bool? ReadOnly = null;
        public bool? IsAdminOnly = null;
    }

    internal static class CrossbowConfig
    {
        internal static ConfigEntry<float> PierceDamage = null!;
        internal static ConfigEntry<float> KnockbackForce = null!;
        internal static ConfigEntry<float> RecoilPushbackForce = null!;
        internal static ConfigEntry<float> ReloadTimeMultiplier = null!;
        internal static ConfigEntry<float> ProjectileVelocityMultiplier = null!;

        internal static void CreateConfigValues(ConfigFile config)
        {
            // One shared tag object marks every stat setting as admin-only. Each Bind also gets
            // its own object that holds only its sort order.
            var attributes = new ConfigurationManagerAttributes
            {
                IsAdminOnly = true
            };

            // The return value is not kept, because this entry only shows a read-only notice in
            // the settings list.
            config.Bind("Important Notice", "RestartWarning", "Changes require a game restart to take effect.",
                new ConfigDescription("General mod notice.", null,
                new ConfigurationManagerAttributes { Order = 1000, HideSettingName = true, ReadOnly = true }));

            // AcceptableValueRange makes BepInEx clamp out-of-range values, so pierce damage stays
            // between 0 and 200 even if the file holds a larger number.
            PierceDamage = config.Bind("Stats", "Pierce Damage", 1f,
                new ConfigDescription("Base pierce damage for the Wooden Crossbow.",
                new AcceptableValueRange<float>(0f, 200f),
                new ConfigurationManagerAttributes { Order = 100 }, attributes));

            KnockbackForce = config.Bind("Stats", "Knockback Force", 5f,
                new ConfigDescription("Force applied to targets when hit.",
                new AcceptableValueRange<float>(0f, 100f),
                new ConfigurationManagerAttributes { Order = 90 }, attributes));

            RecoilPushbackForce = config.Bind("Stats", "Recoil Pushback Force", 0f,
                new ConfigDescription("Pushback force applied to the player when firing the crossbow.",
                new AcceptableValueRange<float>(0f, 10f),
                new ConfigurationManagerAttributes { Order = 80 }, attributes));

            // The multiplier scales the cached base reload time. For example, a base of 2 seconds
            // times 0.7 gives 1.4 seconds.
            ReloadTimeMultiplier = config.Bind("Combat", "Reload Time Multiplier", 0.7f,
                new ConfigDescription("Multiplier applied to reload duration (0.7 = 30% faster reload).",
                new AcceptableValueRange<float>(0.1f, 2.0f),
                new ConfigurationManagerAttributes { Order = 70 }, attributes));

            ProjectileVelocityMultiplier = config.Bind("Combat", "Projectile Velocity Multiplier", 0.4f,
                new ConfigDescription("Multiplier for bolt velocity relative to base Arbalest. Visual only.",
                new AcceptableValueRange<float>(0.1f, 1.0f),
                new ConfigurationManagerAttributes { Order = 60 }, attributes));
        }

        /// <summary>
        /// Every entry triggers the same refresh, so changing one value rewrites all five stats
        /// from their current config values.
        /// </summary>
        internal static void RegisterChangeCallbacks()
        {
            PierceDamage.SettingChanged += (_, _) => UpdateLiveWeaponStats();
            KnockbackForce.SettingChanged += (_, _) => UpdateLiveWeaponStats();
            RecoilPushbackForce.SettingChanged += (_, _) => UpdateLiveWeaponStats();
            ReloadTimeMultiplier.SettingChanged += (_, _) => UpdateLiveWeaponStats();
            ProjectileVelocityMultiplier.SettingChanged += (_, _) => UpdateLiveWeaponStats();
        }

        private static void UpdateLiveWeaponStats()
        {
            Items.WoodenCrossbowItem.ApplyConfigStats();
        }
    }
}
