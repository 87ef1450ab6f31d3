/*
 * Replaces an item's firing sounds with two volume-scaled copies: one of its own first sound
 * effect and one of another weapon's. Non-sound effects in the trigger list are kept, and the two
 * new clones are appended. If either side has no sound effect, the item is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace WoodenCrossbow.Utilities;

public static class AudioHelper
{
    public static void ConfigureWeaponAudio(
        ItemDrop targetItemDrop,
        string bowPrefabName,
        float originalVolume = 0.2f,
        float bowVolume = 0.8f)
    {
        if (targetItemDrop?.m_itemData?.m_shared == null)
        {
            return;
        }

        var targetShared = targetItemDrop.m_itemData.m_shared;
        var sourceShared = PrefabManager.Instance.GetPrefab(bowPrefabName)
            ?.GetComponent<ItemDrop>()?.m_itemData?.m_shared;

        if (sourceShared == null)
        {
            Jotunn.Logger.LogWarning($"[AudioHelper] Could not resolve SharedData for '{bowPrefabName}'.");
            return;
        }

        // Only the first audio entry on each side is cloned, but every audio entry is later
        // dropped from the target list.
        var targetSfxPrefab = targetShared.m_triggerEffect?.m_effectPrefabs
            ?.FirstOrDefault(e => e.m_prefab != null && IsAudioPrefab(e.m_prefab))?.m_prefab;

        var sourceSfxPrefab = sourceShared.m_triggerEffect?.m_effectPrefabs
            ?.FirstOrDefault(e => e.m_prefab != null && IsAudioPrefab(e.m_prefab))?.m_prefab;

        if (targetSfxPrefab == null || sourceSfxPrefab == null)
        {
            return;
        }

        // Builds a name part from the item's name token, so "$item_woodencrossbow" becomes
        // "item_woodencrossbow". "CustomWeapon" is used when the name is null.
        var baseName = targetShared.m_name?.Replace("$", "").Replace(" ", "") ?? "CustomWeapon";

        // The volume goes into the clone name as a percentage, so 0.4 gives
        // "SFX_item_woodencrossbow_Original_40".
        var originalClone = PrefabManager.Instance.CreateClonedPrefab(
            $"SFX_{baseName}_Original_{Mathf.RoundToInt(originalVolume * 100f)}",
            targetSfxPrefab);

        var bowClone = PrefabManager.Instance.CreateClonedPrefab(
            $"SFX_{baseName}_Bow_{Mathf.RoundToInt(bowVolume * 100f)}",
            sourceSfxPrefab);

        AdjustVolume(originalClone, originalVolume);
        AdjustVolume(bowClone, bowVolume);

        PrefabManager.Instance.AddPrefab(originalClone);
        PrefabManager.Instance.AddPrefab(bowClone);

        var effects = targetShared.m_triggerEffect?.m_effectPrefabs
            ?.Where(e => e.m_prefab != null && !IsAudioPrefab(e.m_prefab))
            .ToList() ?? new List<EffectList.EffectData>();

        effects.Add(new EffectList.EffectData { m_prefab = originalClone, m_enabled = true, m_attach = true });
        effects.Add(new EffectList.EffectData { m_prefab = bowClone, m_enabled = true, m_attach = true });

        // A new EffectList is assigned instead of editing the old list's array.
        targetShared.m_triggerEffect = new EffectList { m_effectPrefabs = effects.ToArray() };
    }

    /// <summary>
    /// Treats a prefab as sound when its name starts with "sfx_" in any letter case. It also counts
    /// as sound when it or any child, active or inactive, has an AudioSource or ZSFX.
    /// </summary>
    private static bool IsAudioPrefab(GameObject prefab)
    {
        if (prefab == null)
        {
            return false;
        }

        if (prefab.name.StartsWith("sfx_", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return prefab.GetComponentInChildren<AudioSource>(true) != null
               || prefab.GetComponentInChildren<ZSFX>(true) != null;
    }

    /// <summary>
    /// Scales both plain AudioSource volume and the ZSFX random volume range, including on inactive
    /// children. For example, a 0.8 source at multiplier 0.4 becomes 0.32.
    /// </summary>
    private static void AdjustVolume(GameObject sfxPrefab, float multiplier)
    {
        if (sfxPrefab == null)
        {
            return;
        }

        foreach (var source in sfxPrefab.GetComponentsInChildren<AudioSource>(true))
        {
            source.volume *= multiplier;
        }

        foreach (var zsfx in sfxPrefab.GetComponentsInChildren<ZSFX>(true))
        {
            zsfx.m_minVol *= multiplier;
            zsfx.m_maxVol *= multiplier;
        }
    }
}
