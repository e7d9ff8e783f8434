// Stand-in for BepInEx 5: the plugin attribute and base class, paths, logging to the console,
// and a config file that reads and writes its .cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// These write straight to the console, while a BepInEx log source instead raises its log event
    /// for the registered listeners to handle.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = new System.Version(version);
        }

        public string GUID { get; }
        public string Name { get; }
        public System.Version Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Metadata = metadata };
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDefinition definition, Type settingType, object defaultValue, string description)
        {
            Definition = definition;
            SettingType = settingType;
            DefaultValue = BoxedValue = defaultValue;
            Description = description;
        }

        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public string Description { get; }
        public object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(ConfigDefinition definition, T defaultValue, string description)
            : base(definition, typeof(T), defaultValue, description) { }

        /// <summary>
        /// Setting Value here only stores it. BepInEx also raises SettingChanged and saves the file
        /// when SaveOnConfigSet is on.
        /// </summary>
        public T Value { get => (T)BoxedValue; set => BoxedValue = value; }
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, string> saved = new Dictionary<ConfigDefinition, string>();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly bool saveOnBind;

        public ConfigFile(string configPath, bool saveOnBind)
        {
            ConfigFilePath = configPath;
            this.saveOnBind = saveOnBind;
            if (!File.Exists(configPath)) { return; }
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); }
                else if (!line.StartsWith("#") && eq > 0)
                {
                    saved[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public string ConfigFilePath { get; }
        public ICollection<ConfigDefinition> Keys => entries.Keys;
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out ConfigEntryBase bound)) { return (ConfigEntry<T>)bound; }
            var entry = new ConfigEntry<T>(definition, defaultValue, description);
            if (saved.TryGetValue(definition, out string text))
            {
                entry.BoxedValue = TomlTypeConverter.ConvertToValue(text, typeof(T));
            }
            entries[definition] = entry;
            if (saveOnBind) { Save(); }
            return entry;
        }

        public void Save()
        {
            // The file written here holds only section headers, each description and "key =
            // value". BepInEx also writes a file header and each setting's type and default value.
            var sb = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.Values.GroupBy(e => e.Definition.Section))
            {
                sb.Append('[').Append(section.Key).Append("]\n\n");
                foreach (ConfigEntryBase e in section)
                {
                    sb.Append("# ").Append(e.Description).Append('\n').Append(e.Definition.Key).Append(" = ")
                      .Append(TomlTypeConverter.ConvertToString(e.BoxedValue, e.SettingType)).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    public static class TomlTypeConverter
    {
        public static string ConvertToString(object value, Type valueType) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// An enum setting fails here in Convert.ChangeType, whereas BepInEx's converter reads
        /// enums by their names.
        /// </summary>
        public static object ConvertToValue(string value, Type valueType) =>
            valueType == typeof(bool) ? bool.Parse(value) : Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
    }
}
