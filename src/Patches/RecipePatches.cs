/*
 * Harmony postfixes on Player that enable the crossbow recipe once the player knows any trigger
 * item. One patch reacts when an item is newly learned. The other covers items already known from
 * a loaded save when the player spawns.
 */
using HarmonyLib;
using UnityEngine;
using WoodenCrossbow.Items;
using WoodenCrossbow.Utilities;

namespace WoodenCrossbow.Patches
{
    [HarmonyPatch(typeof(Player))]
    public static class RecipePatches
    {
        [HarmonyPatch(nameof(Player.AddKnownItem))]
        [HarmonyPostfix]
        private static void Postfix_AddKnownItem(Player __instance, ItemDrop.ItemData item)
        {
            if (__instance == null || item == null)
            {
                return;
            }

            // Check if the added item is part of our unlock list
            if (WoodenCrossbowItem.UnlockTriggerTokens.Contains(item.m_shared.m_name))
            {
                WoodenCrossbowItem.UnlockRecipeForPlayer(__instance);
            }
        }

        [HarmonyPatch(nameof(Player.OnSpawned))]
        [HarmonyPostfix]
        private static void Postfix_OnSpawned(Player __instance)
        {
            // Only the owning player is checked, so another player's spawn does not trigger an
            // unlock here.
            if (__instance == null || !__instance.IsOwner())
            {
                return;
            }

            // On spawn, scan known items (including ones loaded from disk save)
            foreach (var token in WoodenCrossbowItem.UnlockTriggerTokens)
            {
                if (__instance.IsKnownMaterial(token))
                {
                    WoodenCrossbowItem.UnlockRecipeForPlayer(__instance);
                    // One match is enough, so the scan stops at the first known trigger.
                    break;
                }
            }
        }
    }
}
