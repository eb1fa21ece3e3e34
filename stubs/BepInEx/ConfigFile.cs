// Stand-in for BepInEx's config file: entries bound by section and key, read from and saved to a
// plain text file that a player can edit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _stored = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        /// <summary>Each Bind saves the file, so saveOnInit needs nothing more here.</summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            if (File.Exists(configPath))
            {
                Read();
            }
        }

        /// <summary>The value starts from the file's where it has the key and can be read.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding a section and key that are already bound makes a second entry here, and that
            // key is then written twice on save; BepInEx returns the entry already bound instead.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (_stored.TryGetValue((section, key), out string text) && TryParse(text, out T value))
            {
                entry.Load(value);
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Writes every bound entry, grouped by section, with its description and default.</summary>
        internal void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    text.Append("## ").AppendLine(entry.Description);
                    text.Append("# Default value: ").AppendLine(Format(entry.DefaultValue));
                    text.Append(entry.Key).Append(" = ").AppendLine(Format(entry.BoxedValue)).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }

        private void Read()
        {
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    _stored[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        private static bool TryParse<T>(string text, out T value)
        {
            try
            {
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                value = default;
                return false;
            }
        }

        private static string Format(object value)
        {
            return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section;
        internal string Key;
        internal string Description;
        internal object DefaultValue;

        internal abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            _file = file;
            Section = section;
            Key = key;
            Description = description;
            DefaultValue = defaultValue;
            _value = defaultValue;
        }

        /// <summary>Setting it saves the file.</summary>
        public T Value
        {
            get { return _value; }
            set
            {
                // Every set saves the file here, even when the value is unchanged, and no
                // SettingChanged event is raised; BepInEx skips an unchanged value and raises that
                // event on a change.
                _value = value;
                _file.Save();
            }
        }

        internal override object BoxedValue => _value;

        internal void Load(T value)
        {
            _value = value;
        }
    }
}
