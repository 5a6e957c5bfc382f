// Stand-in for the BepInEx mod loader's configuration (BepInEx.Configuration): a .cfg file of
// [Section] and "Key = Value" lines, read when it is opened and written back, with each entry's
// description and default, whenever an entry is bound or changed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), string> _unbound = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            string section = "";
            foreach (string raw in File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : Array.Empty<string>())
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line[1..^1];
                else if (!line.StartsWith("#") && line.Contains('='))
                    _unbound[(section, line[..line.IndexOf('=')].Trim())] = line[(line.IndexOf('=') + 1)..].Trim();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>The bound entry, as the configuration manager finds it to change it.</summary>
        public ConfigEntryBase this[string section, string key] =>
            _entries.FirstOrDefault(e => e.Section == section && e.Key == key)
            ?? throw new KeyNotFoundException($"No config entry {section}/{key}.");

        /// <summary>Binds an entry to the value in the file, or to the default when the file has none.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            // Binding the same section and key twice adds a second entry in this stub. BepInEx
            // returns the entry already bound.
            if (_unbound.Remove((section, key), out string? stored))
                entry.SetSerializedValue(stored);
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var lines = new List<string>();
            var sections = _entries.Select(e => e.Section).Concat(_unbound.Keys.Select(k => k.Section)).Distinct();
            foreach (string section in sections)
            {
                lines.Add($"[{section}]");
                lines.Add("");
                foreach (var entry in _entries.Where(e => e.Section == section))
                {
                    lines.Add($"## {entry.Description}");
                    lines.Add($"# Setting type: {entry.SettingType.Name}");
                    lines.Add($"# Default value: {ConfigEntryBase.Serialize(entry.DefaultValue)}");
                    lines.Add($"{entry.Key} = {entry.GetSerializedValue()}");
                    lines.Add("");
                }
                lines.AddRange(_unbound.Where(u => u.Key.Section == section).Select(u => $"{u.Key.Key} = {u.Value}"));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, string description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public abstract Type SettingType { get; }
        public abstract object? DefaultValue { get; }
        public abstract object? BoxedValue { get; set; }

        public string GetSerializedValue() => Serialize(BoxedValue);

        /// <summary>Sets the value from its text in the file; text that does not parse leaves it as it is.</summary>
        public void SetSerializedValue(string value)
        {
            // This stub drops text that does not parse without a word. BepInEx logs a warning that
            // the value could not be parsed and will be ignored.
            try
            {
                BoxedValue = TypeDescriptor.GetConverter(SettingType).ConvertFromInvariantString(value);
            }
            catch (Exception e) when (e is FormatException || e is NotSupportedException || e.InnerException is FormatException)
            {
            }
        }

        internal static string Serialize(object? value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(file, section, key, description)
        {
            Default = defaultValue;
            _value = defaultValue;
        }

        private T Default { get; }

        public override Type SettingType => typeof(T);
        public override object? DefaultValue => Default;
        public override object? BoxedValue { get => Value; set => Value = (T)value!; }

        /// <summary>Setting another value raises SettingChanged and saves the file.</summary>
        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Save();
            }
        }

        public event EventHandler? SettingChanged;
    }
}
