// Stand-in for the BepInEx mod loader: plugin attributes, the plugin base class, logging to
// standard output, an in-memory config file and the chainloader that loads plugins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile();
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => System.Console.WriteLine($"[Info   :{SourceName,12}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDefinition definition, ConfigDescription description)
        {
            Definition = definition;
            Description = description;
        }

        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }

        // What the loader does with a line a player edited in the config file.
        public void SetSerializedValue(string value)
        {
            var type = SettingType;
            if (type == typeof(string)) BoxedValue = value;
            else if (type.IsEnum) BoxedValue = Enum.Parse(type, value, true);
            else if (type == typeof(KeyboardShortcut)) BoxedValue = new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), value, true));
            else if (type == typeof(Color)) BoxedValue = ParseColor(value.TrimStart('#'));
            else BoxedValue = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        // RRGGBB or RRGGBBAA in hex, as colours are written to the file.
        private static Color ParseColor(string hex)
        {
            byte Channel(int i) => i * 2 < hex.Length ? byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber) : (byte)255;
            return new Color32(Channel(0), Channel(1), Channel(2), Channel(3));
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(definition, description)
        {
            Value = defaultValue;
        }

        // Values outside the description's acceptable range are clamped into it.
        public T Value
        {
            get => _value;
            // This stub only clamps and stores the value. BepInEx's entry also raises its
            // SettingChanged event when the value changes, and this stub has nothing like it.
            set => _value = Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }

        public override Type SettingType => typeof(T);

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    /// <summary>
    /// Kept in memory; the same section and key always give the same entry.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();

        // Null where nothing is bound under that section and key.
        public ConfigEntryBase this[string section, string key] =>
            _entries.TryGetValue((section, key), out var entry) ? entry : null;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (this[section, key] is ConfigEntry<T> existing) return existing;
            var entry = new ConfigEntry<T>(new ConfigDefinition(section, key), defaultValue, configDescription);
            _entries[(section, key)] = entry;
            return entry;
        }
    }

    public readonly struct KeyboardShortcut
    {
        /// <summary>
        /// Holds a single key with no modifiers, and IsDown checks only that key. BepInEx's
        /// shortcut also carries modifier keys, which must be held for IsDown to be true.
        /// </summary>
        public KeyboardShortcut(KeyCode mainKey) => MainKey = mainKey;

        public KeyCode MainKey { get; }

        // True on the frame its key goes down.
        public bool IsDown() => Input.GetKeyDown(MainKey);
    }
}

namespace BepInEx.Bootstrap
{
    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // Lists every plugin of these assemblies by GUID, then adds each to one manager object.
        public static void Load(params Assembly[] assemblies)
        {
            // Adds every plugin found, in type order, with no dependency check or sorting.
            // BepInEx's chainloader orders plugins by their dependencies and skips one whose hard
            // dependency is missing.
            var manager = new GameObject("BepInEx_Manager");
            var types = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(BepInPlugin)))
                .ToList();
            foreach (var type in types)
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
            }
            foreach (var type in types)
            {
                PluginInfos[type.GetCustomAttribute<BepInPlugin>().GUID].Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
        }
    }
}
