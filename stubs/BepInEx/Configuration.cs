// Stand-in for BepInEx.Configuration: a ConfigFile that binds typed entries to a plain
// "[Section]" / "Key = Value" file (descriptions written as comments), keeps the keys it read
// that nothing bound as orphans, and saves on every change while SaveOnConfigSet is on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Section and key are not checked for any characters in this stub, unlike BepInEx, which
    /// throws ArgumentException on ones such as '=', brackets or line breaks.
    /// </summary>
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\u0001" + Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile file;
        public ConfigDefinition Definition { get; }
        public string Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, string description)
        {
            this.file = file;
            Definition = definition;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description;
        }

        internal string Serialize()
        {
            var v = BoxedValue;
            return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString() ?? "";
        }

        /// <summary>Parses text of the entry's type; throws when the text is not one.</summary>
        internal object Parse(string text)
        {
            if (SettingType == typeof(string)) return text;
            if (SettingType.IsEnum) return Enum.Parse(SettingType, text.Trim(), true);
            return Convert.ChangeType(text.Trim(), SettingType, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, string description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                file.OnSettingChanged();
            }
        }

        public override object BoxedValue { get => value; set => Value = (T)value; }
    }

    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private static readonly ManualLogSource Logger = new ManualLogSource("BepInEx");
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Values read from the file whose keys nothing has bound (yet).</summary>
        protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        private void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                OrphanedEntries[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Values are parsed with Convert.ChangeType, so only types it handles can be read back
        /// from the file. Unlike BepInEx, the stub has no converter registry and no
        /// acceptable-value checks.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var def = new ConfigDefinition(section, key);
            if (entries.TryGetValue(def, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, def, defaultValue, description);
            entries[def] = entry;
            if (OrphanedEntries.TryGetValue(def, out var text))
            {
                try { entry.BoxedValue = entry.Parse(text); }
                catch (Exception e)
                {
                    Logger.LogWarning($"Config value of setting \"{def}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {text}");
                }
                OrphanedEntries.Remove(def);
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        internal void OnSettingChanged()
        {
            if (SaveOnConfigSet) Save();
        }

        public void Save()
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var sb = new StringBuilder();
            var all = entries.Values.Select(e => (e.Definition, Entry: e, Text: (string)null))
                .Concat(OrphanedEntries.Select(o => (o.Key, Entry: (ConfigEntryBase)null, Text: o.Value)));
            foreach (var group in all.GroupBy(x => x.Item1.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(group.Key).Append("]\n\n");
                foreach (var x in group)
                {
                    if (x.Entry != null)
                    {
                        foreach (var line in (x.Entry.Description ?? "").Split('\n')) sb.Append("## ").Append(line).Append('\n');
                        sb.Append("# Setting type: ").Append(x.Entry.SettingType.Name).Append('\n');
                        sb.Append("# Default value: ").Append(Format(x.Entry.DefaultValue)).Append('\n');
                        sb.Append(x.Item1.Key).Append(" = ").Append(x.Entry.Serialize()).Append("\n\n");
                    }
                    else sb.Append(x.Item1.Key).Append(" = ").Append(x.Text).Append("\n\n");
                }
            }
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        private static string Format(object v) => v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString() ?? "";

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
