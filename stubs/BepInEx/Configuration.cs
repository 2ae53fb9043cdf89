// Stand-in for BepInEx's configuration: settings bound from a .cfg file, kept in range, written back on change. Not BepInEx's code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? Array.Empty<object>();
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public sealed class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }

        /// A value off the list takes the list's first.
        public override object Clamp(object value) => AcceptableValues.Contains((T)value) ? value : AcceptableValues[0];
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public string GetSerializedValue() => Write(BoxedValue);
        /// <summary>
        /// Text that does not convert makes this throw here, and Bind swallows the exception.
        /// BepInEx's SetSerializedValue catches the failure itself and logs a warning.
        /// </summary>
        public void SetSerializedValue(string value) => BoxedValue = TypeDescriptor.GetConverter(SettingType).ConvertFromInvariantString(value.Trim());

        internal static string Write(object value) =>
            value is bool b ? (b ? "true" : "false") : TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T current;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            current = Clamp(defaultValue);
        }

        public T Value
        {
            get => current;
            set
            {
                value = Clamp(value);
                if (Equals(current, value)) return;
                current = value;
                ConfigFile.Changed(this);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        private T Clamp(T v) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(v) : v;
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }

    /// A plug-in's settings: the values already in the file are the ones bound; each change is
    /// announced and written back in `[Section]` / `Key = Value` form.
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new();
        private readonly Dictionary<(string, string), string> fileValues = new();

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string configPath)
        {
            path = configPath;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int at = line.IndexOf('=');
                    fileValues[(section, line.Substring(0, at).Trim())] = line.Substring(at + 1).Trim();
                }
            }
        }

        /// The host's configuration manager finds an entry by its section and key.
        public ConfigEntryBase this[string section, string key] =>
            entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // An entry already bound under the same section and key with another type is not
            // matched here, so a second entry is added. In BepInEx, Bind fails in that case.
            if (this[section, key] is ConfigEntry<T> bound) return bound;
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
            entries.Add(entry);
            if (fileValues.TryGetValue((section, key), out string text))
            {
                try { entry.SetSerializedValue(text); }
                catch (Exception) { }
            }
            Save();
            return entry;
        }

        internal void Changed(ConfigEntryBase entry)
        {
            Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (var group in entries.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.Append('[').Append(group.Key).Append("]\n");
                foreach (var e in group)
                {
                    text.Append('\n');
                    foreach (string line in e.Description.Description.Split('\n')) text.Append("## ").Append(line).Append('\n');
                    text.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                    text.Append("# Default value: ").Append(ConfigEntryBase.Write(e.DefaultValue)).Append('\n');
                    if (e.Description.AcceptableValues != null) text.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    text.Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append('\n');
                }
                text.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }
}
