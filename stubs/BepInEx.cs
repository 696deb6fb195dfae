// Stand-in for the BepInEx plugin loader (BepInEx.dll), which no registry serves: the plugin
// attribute, the config folder, the plugin base class, the plain-text settings file and the
// log, only as far as src/ and a host use them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID;
        public string Name;
        public string Version;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public static class Paths
    {
        // BepInEx/config under the current folder, unless a host sets another.
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ManualLogSource Logger { get; private set; }

        public ConfigFile Config { get; private set; }
    }
}

namespace BepInEx.Configuration
{
    // The settings file: [Section] headers, each description as a # comment, Key = value lines.
    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<string, string> m_fileValues = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            m_path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && !line.StartsWith("#"))
                    m_fileValues[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;
            string text;
            if (m_fileValues.TryGetValue(section + "." + key, out text))
            {
                try
                {
                    value = typeof(T) == typeof(KeyboardShortcut)
                        ? (T)(object)KeyboardShortcut.Parse(text)
                        : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // A value that cannot be read keeps the default.
                }
            }
            // Binding the same section and key twice adds a second entry here, whereas BepInEx
            // returns the entry already bound.
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, description, value);
            m_entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Keys read from the file that no Bind asks for are not written back, so the first Save
        /// drops them; BepInEx keeps such orphaned entries in the file.
        /// </summary>
        internal void Save()
        {
            StringBuilder text = new StringBuilder();
            string section = null;
            foreach (ConfigEntryBase entry in m_entries)
            {
                if (entry.Section != section)
                {
                    section = entry.Section;
                    text.Append("[" + section + "]\n\n");
                }
                object value = entry.BoxedValue;
                string shown = value is bool ? value.ToString().ToLowerInvariant()
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                text.Append("# " + entry.Description + "\n" + entry.Key + " = " + shown + "\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllText(m_path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section;
        internal string Key;
        internal string Description;

        internal abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile m_file;
        private T m_value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
        {
            m_file = file;
            Section = section;
            Key = key;
            Description = description;
            m_value = value;
        }

        // Each change is written to the file at once, so it lasts to the next start.
        public T Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
                m_file.Save();
            }
        }

        internal override object BoxedValue { get { return m_value; } }
    }

    public struct KeyboardShortcut
    {
        private readonly KeyCode[] m_modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            m_modifiers = modifiers;
        }

        public KeyCode MainKey { get; private set; }

        public IEnumerable<KeyCode> Modifiers { get { return m_modifiers; } }

        // True in the frame the main key goes down while every modifier is held.
        public bool IsDown()
        {
            // Extra keys held alongside do not stop this stub, whereas BepInEx returns false when
            // a modifier key outside the shortcut is also held.
            if (!Input.GetKeyDown(MainKey)) return false;
            foreach (KeyCode modifier in m_modifiers)
                if (!Input.GetKey(modifier)) return false;
            return true;
        }

        // Written as "R + LeftAlt": the main key, then the modifiers.
        public override string ToString()
        {
            string s = MainKey.ToString();
            foreach (KeyCode modifier in m_modifiers) s += " + " + modifier;
            return s;
        }

        internal static KeyboardShortcut Parse(string text)
        {
            string[] parts = text.Split('+');
            KeyCode[] modifiers = new KeyCode[parts.Length - 1];
            for (int i = 1; i < parts.Length; i++)
                modifiers[i - 1] = (KeyCode)Enum.Parse(typeof(KeyCode), parts[i].Trim(), true);
            return new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), parts[0].Trim(), true), modifiers);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string m_sourceName;

        public ManualLogSource(string sourceName)
        {
            m_sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info: " + m_sourceName + "] " + data);
        }
    }
}
