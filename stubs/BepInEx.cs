// Stand-in for the BepInEx mod loader: a small working replacement for the plug-in attributes, the
// plug-in base class and its config file, which is read and written as BepInEx lays it out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>()!;
            // The path here is relative to the working directory, whereas BepInEx builds it from
            // its own config folder under the game's BepInEx directory.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>The plug-in's settings, kept in one file of [Section] headers and Key = value lines.</summary>
    public class ConfigFile : IEnumerable<ConfigEntryBase>
    {
        private readonly Dictionary<(string Section, string Key), string> _fileValues = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (!File.Exists(ConfigFilePath))
            {
                return;
            }

            var section = "";
            foreach (var line in File.ReadLines(ConfigFilePath).Select(l => l.Trim()))
            {
                int split = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1].Trim();
                }
                else if (!line.StartsWith('#') && split > 0)
                {
                    _fileValues[(section, line[..split].Trim())] = line[(split + 1)..].Trim();
                }
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription = null)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            _entries.Add(entry);
            if (_fileValues.TryGetValue((section, key), out var text))
            {
                entry.SetSerializedValue(text);
            }

            Save();
            return entry;
        }

        /// <summary>
        /// Here only a ## description line goes above each setting. BepInEx also writes a header
        /// naming the plug-in and, for each setting, its type and default value.
        /// </summary>
        public void Save()
        {
            var lines = new List<string>();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var entry in section)
                {
                    lines.Add("");
                    lines.Add($"## {entry.Description?.Description}");
                    lines.Add($"{entry.Key} = {entry.GetSerializedValue()}");
                }

                lines.Add("");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            File.WriteAllLines(ConfigFilePath, lines);
        }

        public IEnumerator<ConfigEntryBase> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription? description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription? Description { get; }
        public abstract Type SettingType { get; }
        public abstract object? BoxedValue { get; set; }

        public string GetSerializedValue() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture) ?? "";

        /// <summary>Sets the value from text, as the config file and the settings window give it.</summary>
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                Console.WriteLine($"[BepInEx] Value '{value}' of setting '{Key}' could not be parsed and is ignored.");
            }
        }

        protected object? ClampValue(object? value) =>
            value == null || Description?.AcceptableValues == null ? value : Description.AcceptableValues.Clamp(value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription? description)
            : base(configFile, section, key, description)
        {
            _value = (T)ClampValue(defaultValue)!;
        }

        public event EventHandler? SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                var clamped = (T)ClampValue(value)!;
                if (Equals(clamped, _value))
                {
                    return;
                }

                _value = clamped;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override Type SettingType => typeof(T);

        public override object? BoxedValue
        {
            get => Value;
            set => Value = (T)value!;
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase? AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// There is no check here that the minimum does not exceed the maximum; BepInEx throws an
        /// ArgumentException in that case.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }

            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }
    }
}
