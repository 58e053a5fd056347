// Stand-in for BepInEx.Configuration: a .cfg file of sections and keys, read when opened and written on Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            // A null section or key becomes an empty string in this stub, while BepInEx throws for
            // a null and for characters that a .cfg file does not allow.
            Section = section ?? "";
            Key = key ?? "";
        }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => Section.GetHashCode() * 31 + Key.GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public abstract class ConfigEntryBase
    {
        /// <summary>
        /// The definition argument is ignored here; BepInEx keeps it on the entry as its
        /// Definition.
        /// </summary>
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, string description)
        {
            ConfigFile = configFile;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Write(BoxedValue);

        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = Read(value, SettingType);
            }
            catch (Exception)
            {
                // A value that does not parse keeps the default, as BepInEx does.
            }
        }

        internal static string Write(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static object Read(string value, Type type)
        {
            value = value.Trim();
            if (type.IsEnum) return Enum.Parse(type, value, true);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, string description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            // This stub neither clamps the value nor raises a SettingChanged event, whereas
            // BepInEx clamps it through the entry's acceptable values and raises SettingChanged
            // before saving.
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                ConfigFile.OnSet();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file whose keys are not bound yet; bound keys take them.
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            Reload();
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public ICollection<ConfigDefinition> Keys => entries.Keys;
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            var def = new ConfigDefinition(section, key);
            if (entries.TryGetValue(def, out var existing)) return (ConfigEntry<T>)existing;

            var entry = new ConfigEntry<T>(this, def, defaultValue, description);
            entries[def] = entry;
            bool save = SaveOnConfigSet;
            SaveOnConfigSet = false;
            if (orphans.TryGetValue(def, out var raw))
            {
                entry.SetSerializedValue(raw);
                orphans.Remove(def);
            }
            SaveOnConfigSet = save;
            if (SaveOnConfigSet) Save();
            return entry;
        }

        internal void OnSet()
        {
            if (SaveOnConfigSet) Save();
        }

        /// <summary>Reads the file's values; bound keys take theirs, the rest wait for their Bind.</summary>
        public void Reload()
        {
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(ConfigFilePath))
            {
                string l = line.Trim();
                if (l.Length == 0 || l.StartsWith("#")) continue;
                if (l.StartsWith("[") && l.EndsWith("]"))
                {
                    section = l.Substring(1, l.Length - 2).Trim();
                    continue;
                }
                int eq = l.IndexOf('=');
                if (eq <= 0) continue;
                var def = new ConfigDefinition(section, l.Substring(0, eq).Trim());
                string value = l.Substring(eq + 1).Trim();
                if (entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(value);
                else orphans[def] = value;
            }
        }

        public void Save()
        {
            var sections = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
            foreach (var kv in entries)
            {
                var e = kv.Value;
                var sb = new StringBuilder();
                if (!string.IsNullOrEmpty(e.Description)) sb.Append("## ").Append(e.Description.Replace("\n", "\n## ")).Append('\n');
                sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                sb.Append("# Default value: ").Append(ConfigEntryBase.Write(e.DefaultValue)).Append('\n');
                sb.Append(kv.Key.Key).Append(" = ").Append(e.GetSerializedValue()).Append('\n');
                Add(sections, kv.Key.Section, sb.ToString());
            }
            foreach (var kv in orphans)
                Add(sections, kv.Key.Section, kv.Key.Key + " = " + kv.Value + "\n");

            // The stub writes no header lines naming the plug-in and its GUID at the top of the
            // file, unlike BepInEx's Save.
            var file = new StringBuilder();
            foreach (var s in sections)
            {
                file.Append('[').Append(s.Key).Append("]\n\n");
                foreach (string item in s.Value) file.Append(item).Append('\n');
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, file.ToString());
        }

        private static void Add(SortedDictionary<string, List<string>> sections, string section, string text)
        {
            if (!sections.TryGetValue(section, out var list)) sections[section] = list = new List<string>();
            list.Add(text);
        }
    }
}
