/*
 * Adds the display name for the item's name token in English and Czech, so the
 * "$item_woodencrossbow" name set on the item resolves to readable text. The key itself omits the
 * leading "$".
 */
namespace WoodenCrossbow.Localizations
{
    using Jotunn.Entities;
    using Jotunn.Managers;
    using System.Collections.Generic;

    public static class ModLocalizationManager
    {
        public static void Init()
        {
            var localization = LocalizationManager.Instance.GetLocalization();

            // English
            string lang = "English";
            localization.AddTranslation(ref lang, new Dictionary<string, string>()
            {
                { "item_woodencrossbow", "Wooden Crossbow" }
            });

            // Czech
            lang = "Czech";
            localization.AddTranslation(ref lang, new Dictionary<string, string>()
            {
                { "item_woodencrossbow", "Dřevěná kuše" }
            });
        }
    }
}
