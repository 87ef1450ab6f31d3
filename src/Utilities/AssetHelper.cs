/*
 * Loads a sprite from an image file given relative to the folder that holds the plugin's assembly.
 * It returns null with a logged warning when the file is absent, and returns null without logging
 * if the folder cannot be determined.
 */
using BepInEx;
using Jotunn.Managers;
using Jotunn.Utils;
using Jotunn.Entities;
using Jotunn.Configs;
using UnityEngine;
using HarmonyLib;
using System.Reflection;
using System.IO;

namespace WoodenCrossbow.Utilities
{
    public static class AssetHelper
    {
        public static Sprite? LoadSpriteFromFile(string relativePath)
        {
            string pluginLocation = Assembly.GetExecutingAssembly().Location;
            string? pluginFolder = Path.GetDirectoryName(pluginLocation);

            if (pluginFolder == null)
            {
                return null;
            }

            string fullPath = Path.Combine(pluginFolder, relativePath);
            if (!File.Exists(fullPath))
            {
                Jotunn.Logger.LogWarning($"[AssetHelper] File not found at path: {fullPath}");
                return null;
            }

            return AssetUtils.LoadSpriteFromFile(fullPath);
        }
    }
}
